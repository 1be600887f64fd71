using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tavern.Common
{
	/// <summary>
	/// What the device's back key does: the latest pushed action. Back() runs it without popping;
	/// the action pops itself (as GraphGO.OnBackClick does).
	/// </summary>
	[CreateAssetMenu]
	public class BackKeySO : ScriptableObject
	{
		Stack<Action> stack = new Stack<Action>();

		public void Push(Action action)
		{
			stack.Push(action);
		}

		public void Pop()
		{
			if (stack.Count > 0)
			{
				stack.Pop();
			}
		}

		public void Back()
		{
			if (stack.Count > 0)
			{
				stack.Peek()();
			}
		}
	}
}
