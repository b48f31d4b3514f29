/*
 * Exercises the shared UI helpers. The static Messenger must route each message only to the
 * listeners registered for it. ObservableCollectionEx must add and remove in bulk while skipping
 * items it already holds or that are of the wrong type. Tree items must load their children lazily
 * through a supplied function, and TreeCollectionManager must flatten a tree into one collection
 * with each child placed under its parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.UI.Collections;
using Common.UI.Helpers;
using Common.UI.MVVM;
using Xunit;

namespace NormeRa.Tests
{
	public class CommonUITests
	{
		/// <summary>
		/// Records every message and parameter it receives, so a test can check both what was
		/// delivered and how often.
		/// </summary>
		private class Listener : IListener
		{
			public readonly List<Tuple<Message, object>> Received = new List<Tuple<Message, object>>();

			public object ReceiveMessage(Message message, object param)
			{
				Received.Add(Tuple.Create(message, param));
				return null;
			}
		}

		[Fact]
		public void MessengerDeliversOnlyToListenersOfTheMessage()
		{
			var saved = new Message("Saved");
			var closed = new Message("Closed");
			var savedListener = new Listener();
			var closedListener = new Listener();
			Messenger.Register(savedListener, saved);
			// The same listener is registered twice for one message, yet Assert.Single below
			// requires a single delivery.
			Messenger.Register(savedListener, saved);
			Messenger.Register(closedListener, closed);

			Messenger.Send(saved, 42);

			Assert.Equal(Tuple.Create(saved, (object)42), Assert.Single(savedListener.Received));
			Assert.Empty(closedListener.Received);
		}

		[Fact]
		public void RangeChangesSkipPresentAndForeignItems()
		{
			// No CollectionChanged subscriber: raising the notice needs WPF's WeakEventManager<,>, which Mono lacks.
			var collection = new ObservableCollectionEx<string>(new[] { "a", "b" });

			// AddRange takes plain objects: "b" is already present and 5 is not a string, so only
			// "c" and "d" are appended, in that order.
			collection.AddRange(new object[] { "b", "c", 5, "d" });
			Assert.Equal(new[] { "a", "b", "c", "d" }, collection);

			// "a" is removed and the absent "x" is ignored, then "e" is appended; the next call
			// removes "d", which leaves b, c, e.
			collection.AddRemoveRange(new[] { "a", "x" }, new[] { "e" });
			collection.RemoveRange(new[] { "d" });
			Assert.Equal(new[] { "b", "c", "e" }, collection);
		}

		private class Node : TreeCollectionItemBase<int>
		{
			public Node(int value, Func<int, IEnumerable<ITreeCollectionItem>> getChildren) : base(value, getChildren)
			{
			}
		}

		[Fact]
		public void TreeItemLoadsChildrenOnceAndLinksThemToTheParent()
		{
			int calls = 0;
			Func<int, IEnumerable<ITreeCollectionItem>> getChildren = null;
			// The loader refers to itself so every child gets the same loader; values below 2 get
			// two children (v+1 and v+2), and all other values get none.
			getChildren = v =>
			{
				calls++;
				return v < 2 ? new[] { new Node(v + 1, getChildren), new Node(v + 2, getChildren) } : new Node[0];
			};
			// Level is set only to check Padding: at Level 3 the expected Padding is 60.
			var root = new Node(0, getChildren) { Level = 3 };

			Assert.True(root.HasChildren);
			Assert.All(root.Children, c => Assert.Same(root, c.ParentItem));
			// HasChildren and Children are both read, yet the loader ran once, so the node keeps
			// its children after the first load.
			Assert.Equal(1, calls);
			// The last child has value 2, for which the loader returns an empty array, so it
			// reports no children.
			Assert.False(root.Children.Last().HasChildren);
			Assert.Equal(60, root.Padding);
		}

		[Fact]
		public void TreeManagerPlacesChildrenUnderTheirParent()
		{
			Func<int, IEnumerable<ITreeCollectionItem>> getChildren = null;
			getChildren = v => v == 0 ? new[] { new Node(1, getChildren) { IsExpanded = true }, new Node(2, getChildren) } : new Node[0];
			var root = new Node(0, getChildren);
			// The managed collection starts with the root alone; its children appear only after
			// Expand.
			var tree = TreeCollectionManager.CreateWithNewCollection(new[] { root });

			// The first child is expanded but has no children to show.
			tree.Expand(root);
			// Node 3 is added as a child of root and lands after the loaded children 1 and 2,
			// which gives the order 0, 1, 2, 3.
			tree.AddItem(root, new Node(3, getChildren));

			Assert.Equal(new[] { 0, 1, 2, 3 }, tree.Collection.Select(o => ((Node)o).Value));
			// The added node joins as a child, not as a new root, so GetRoots still yields only
			// the root.
			Assert.Same(root, Assert.Single(tree.GetRoots()));
		}
	}
}
