// Stand-in for Unity: MonoBehaviour (messages called by the player loop, coroutines, Invoke, destroyCancellationToken).
using System;
using System.Collections;
using System.Threading;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, enabledState, started, startQueued, awaitingScene;
		internal CancellationTokenSource destroyCts;

		public CancellationToken destroyCancellationToken
		{
			get
			{
				// Read first after destroy, this gives an already cancelled token; Unity throws
				// MissingReferenceException instead.
				if (destroyCts == null) { destroyCts = new CancellationTokenSource(); if (destroyed) destroyCts.Cancel(); }
				return destroyCts.Token;
			}
		}

		#region Coroutines

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (destroyed || gameObjectRef is null || !gameObjectRef.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Loop.StartCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.Stop(); }
		public void StopCoroutine(IEnumerator routine) => Loop.StopCoroutines(this, c => c.root == routine);
		public void StopAllCoroutines() => Loop.StopCoroutines(this, c => true);

		#endregion

		#region Invoke

		public void Invoke(string methodName, float time) => Loop.AddInvoke(this, methodName, time, -1f);
		public void CancelInvoke() => Loop.CancelInvokes(this, null);
		public void CancelInvoke(string methodName) => Loop.CancelInvokes(this, methodName);
		public bool IsInvoking() => Loop.IsInvoking(this, null);
		public bool IsInvoking(string methodName) => Loop.IsInvoking(this, methodName);

		#endregion
	}
}
