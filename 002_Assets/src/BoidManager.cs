/*
 * Spawns a flock at shuffled spawn points, advances it every frame and mirrors each boid onto the
 * horse object at the same index in 3D. Start runs do_SpawnBoids once. Update then simulates each
 * boid against the shared list and copies the 2D positions and headings onto the horses.
 */
using MiriNor;
using System.Collections.Generic;
using UnityEngine;

namespace SELTAVEL
{
    public class BoidManager : MonoBehaviour
    {
        [SerializeField]
        private int spawnBoids = 10;
        [SerializeField]
        private Boid boidPrefab;
        [SerializeField]
        private Transform boidParent;

        [SerializeField]
        Instance_Horse horsePrefab;
        [SerializeField]
        Transform horseParent;

        [SerializeField]
        private Collider2D[] edgeColliders;

        [SerializeField]
        private Transform[] spawnPoints;

        [SerializeField]
        float scaleFactor = 1;

        List<Boid> boids = new();
        List<Instance_Horse> horses = new();

        private void Start()
        {
            do_SpawnBoids();
        }

        private void do_SpawnBoids()
        {
            // Each boid takes its own spawn point, so the count can't exceed the number of points.
            spawnBoids = Mathf.Min(spawnBoids, spawnPoints.Length);

            // The loops below index both lists up to spawnBoids, so they rely on these calls
            // leaving at least that many entries.
            MiriNor.Recycler.MatchCount(spawnBoids, ref boids, boidPrefab, transform);
            MiriNor.Recycler.MatchCount(spawnBoids, ref horses, horsePrefab, horseParent);

            Transform[] shuffledSpawns = spawnPoints;
            FrankRandom.Do_ShuffleArray(ref shuffledSpawns);

            for (int i = 0; i < spawnBoids; i++)
            {
                boids[i].Do_SetStartValues(shuffledSpawns[i].localPosition);
            }

            do_CopyTransforms();
        }

        private void do_CopyTransforms()
        {
            for (int i = 0; i < spawnBoids; i++)
            {
                // Boid x,y become horse x,z after scaling. The Y rotation is negated so the
                // horse's forward, (-sin d, 0, cos d), matches the boid heading.
                var boidTransformPos = boids[i].Get_Position() * scaleFactor;
                horses[i].transform.localPosition = new(boidTransformPos.x, 0, boidTransformPos.y);
                horses[i].transform.localEulerAngles = new(0, -boids[i].Get_Rotation(), 0);
            }
        }

        private void Update()
        {
            for (int i = 0; i < boids.Count; i++)
            {
                // Boids update in list order, so later ones see positions that earlier ones
                // already moved this frame.
                boids[i].Do_Simulate(boids);
            }

            do_CopyTransforms();
        }
    }
}
