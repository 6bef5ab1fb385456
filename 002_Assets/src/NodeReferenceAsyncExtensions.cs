/*
 * Turns the callback-based LoadNode into an awaitable. Success completes it with the loaded node,
 * and failure makes the await throw a DataCraftException built from the reason.
 */
using Telrevia.DataCraft.Lib.Interfaces;
using Telrevia.DataCraft.Lib.Models;
using Telrevia.DataCraft.Unity;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class NodeReferenceAsyncExtensions
{
	public static async Awaitable<T> LoadNodeAsync<T>(this NodeReference<T> nodeReference)
		where T : INode, new()
	{

		var completionSource = new AwaitableCompletionSource<T>();

		nodeReference.LoadNode(
			r => completionSource.SetResult(r.Node),
			reason => completionSource.SetException(new DataCraftException(reason))
		);

		return await completionSource.Awaitable;
	}
}
