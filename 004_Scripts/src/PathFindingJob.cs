/*
 * Base for a best-first path search over a fixed set of nodes keyed by TKey. Do_FindPath resets
 * and validates, then repeatedly takes the top node from a heap and closes it. When that node is
 * the target, it retraces the parent links; otherwise the subclass expands it through
 * do_CheckConnections. Outside debug mode the search runs on a background thread and returns to
 * the main thread before finishing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MiriNor
{
 public abstract class PathFindingJob<TKey, TNode> where TKey : IEquatable<TKey>
  where TNode : PathNode<TKey, TNode>
 {
  public TKey from { get; protected set; }
  public TKey to { get; protected set; }

  public bool hasFoundPath { get; protected set; }
  public bool isSearching { get; protected set; }
  
  public IEnumerable<TNode> path { get; protected set; }
  
  protected Dictionary<TKey, TNode> allNodes;
  
  protected Heap<TNode> openNodes;
  protected TNode currentNode;
  
  protected int completedSteps;
  
  public PathFindingJob(TKey from, TKey to, IEnumerable<TNode> nodes)
  {
   this.from = from;
   this.to = to;
   
   allNodes = new Dictionary<TKey, TNode>();
   foreach (TNode node in nodes)
   {
    // Dictionary.Add throws on a repeated key, so every node needs a unique key.
    allNodes.Add(node.key, node);
   }
  }
  
  public async Awaitable<bool> Do_FindPath()
  {
   do_PrepareJob();
   
   hasFoundPath = false;
   isSearching = true;
   
   if (!get_IsValidJob())
   {
    isSearching = false;
    return false;
   }

   if (!PathFinding.debug)
   {
    await Awaitable.BackgroundThreadAsync();
   }
   
   // Sized to the node count, so the heap can hold every node at once.
   openNodes = new Heap<TNode>(allNodes.Count);
   get_Node(from, out var startNode);
   openNodes.Do_Add(startNode);
   
   while (openNodes.Get_Count() != 0)
   {
    if (PathFinding.debug)
    {
     // Waits a frame at a time until PathFinding.allowedSteps reaches completedSteps, which lets
     // the search be advanced step by step.
     while (PathFinding.allowedSteps < completedSteps)
     {
      await Awaitable.NextFrameAsync();
     }
    }
    
    // Do_Stop clears isSearching, and this check ends the search before the next node is taken.
    if (!isSearching)
    {
     if (!PathFinding.debug) await Awaitable.MainThreadAsync();
     return false;
    }
    
    currentNode = openNodes.Do_RemoveFirst();
    currentNode.isClosed = true;
    
    if (currentNode.key.Equals(to))
    {
     // When from equals to, the start node is taken first and the retrace loop never runs, so path
     // is empty.
     do_RetracePath();
     if (!PathFinding.debug) await Awaitable.MainThreadAsync();
     hasFoundPath = true;
     isSearching = false;
     return true;
    }
    
    do_CheckConnections();
    
    completedSteps++;
   }
   
   if (!PathFinding.debug) await Awaitable.MainThreadAsync();
   Debug.LogError("Could not find path");

   hasFoundPath = false;
   isSearching = false;
   return false;
  }

  public void Do_Stop()
  {
   isSearching = false;
  }
  
  protected abstract void do_CheckConnections();
  
  protected virtual bool get_IsValidJob()
  {
   if (allNodes == null)
   {
    Debug.LogError("Invalid path nodes");
    return false;
   }

   if (allNodes.Count == 0)
   {
    Debug.LogError($"Invalid path nodes size: {allNodes.Count}");
    return false;
   }

   // Validation skips the closed check but still requires both ends to exist and be walkable.
   if (!get_Node(from, out _, true, false))
   {
    Debug.LogError($"Invalid start position: {from}");
    return false;
   }


   if (!get_Node(to, out _, true, false))
   {
    Debug.LogError($"Invalid end position: {to}");
    return false;
   }

   return true;
  }

  protected bool get_Node(TKey key, out TNode node, bool performWalkableCheck = true, bool performClosedCheck = true)
  {
   if (!allNodes.TryGetValue(key, out node))
    return false;
   
   if (performClosedCheck && node.isClosed)
    return false;

   if (performWalkableCheck && !node.isWalkable)
    return false;

   return true;
  }
  
  protected virtual void do_PrepareJob()
  {
   foreach (TNode node in allNodes.Values) node.Do_ResetNode();
  }
  
  protected virtual void do_RetracePath()
  {
   HashSet<TNode> retracedPath = new HashSet<TNode>();
   
   // Follows parent links back from the target and stops on reaching the start, so the start node
   // itself is not in path.
   while (!currentNode.key.Equals(from))
   {
    retracedPath.Add(currentNode);
    currentNode = currentNode.parent;
   }

   path = retracedPath.Reverse().ToArray();
  }
 }
}
