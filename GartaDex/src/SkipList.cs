using System;
using System.Collections.Generic;
using System.Linq;


namespace GartaDex
{
	/// <summary>
	/// Represents a thread-safe, sorted skip list of unique values.
	/// </summary>
	internal class SkipList<T> : IEnumerable<T> where T : IComparable<T>
	{
		#region Inner Types

		private class SkipListNode
		{
			private List<SkipListNode> myNextNodes;

			public T Value { get; private set; }
			public List<SkipListNode> NextNodes { get { return myNextNodes ?? (myNextNodes = new List<SkipListNode>()); } }

			public SkipListNode(T value)
			{
				Value = value;
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Creates an empty skip list whose initial height can be optionally specified in order to avoid additional array memory re-allocations as the collection is added to.
		/// </summary>
		public SkipList(int initialCapacity = -1)
		{
			Height = (initialCapacity <= 0 ? 4 : (int)Math.Ceiling(Math.Log(initialCapacity, 2)));
		}

		#endregion

		#region Private Members

		private Random Random { get; } = new Random();

		#endregion

		#region Public Properties/Methods

		#region Thread Safe Access To The List

		private ReadWriteLock Lock { get; } = new ReadWriteLock();

		#endregion

		#region Count

		private int myCount = 0;
		public int Count
        {
			get 
			{
				using (Lock.EnterRead())
					return myCount;
			}
			private set
			{
				using (Lock.EnterWrite())
					myCount = value; 

			}
		}

		#endregion

		#region Skip List Specific Apis

		/// <summary>
		/// Retrieves the very first item in the skip list.
		/// </summary>
		public T First
		{
			get
			{
				using (Lock.EnterRead())
				{
					if (FirstNode == null) throw new InvalidOperationException("You cannot retrieve the first item from an empty SkipList.");
					
					return FirstNode.Value;
				}
			}
		}

		/// <summary>
		/// Retrieves the very last item in the skip list.
		/// </summary>
		public T Last
        {
			get
            {
                using (Lock.EnterRead())
                {
					if (LastNode == null) throw new InvalidOperationException("You cannot retrieve the last item from an empty SkipList.");
					
					return LastNode.Value;
                }
            }
        }
		
		private SkipListNode FirstNode { get; set; }

		private SkipListNode LastNode { get; set; }

		/// <summary>
		/// This value is mostly for educational purposes only to show how a skip list functions.  It should be noted
		/// that skip lists can grow as big as needed without loosing performance (that is the entire advantage of the
		/// skip list over a linked list).  The height is calculated using the Math.Ceiling(Math.Log(Count, 2));
		/// Where Count is the number of actual items in the list.
		/// </summary>
		private int Height { get; set; }

		/// <summary>
		/// Inserts the specified value into the skip list, and if another item existed with the same lookup value, that item is returned.
		/// </summary>
		public T Add(T value)
		{
			if (value == null) throw new ArgumentNullException("value");

			using (Lock.EnterWrite())
			{
				// Handle adding the first element when the list is empty
				if (FirstNode == null)
					return AddInitialNode(value);

				List<SkipListNode> levelNodes;
				bool isNewFirst;
				bool matched = Search(value, out levelNodes, out isNewFirst);

				// If the item already exists, do not add it again
				if (matched)
					return levelNodes[0].Value;

				IncreaseListSize(1, levelNodes);

				return Insert(value, levelNodes, isNewFirst);
			}
		}

		/// <summary>
		/// Removes the specified value from the skip list, returning true if it was found.
		/// </summary>
		public bool Remove(T value)
		{
			if (value == null) throw new ArgumentNullException("value");

			using (Lock.EnterWrite())
			{
				if (FirstNode == null || value.CompareTo(FirstNode.Value) < 0)
					return false;

				// The first node carries every level, so the node after it takes over the levels it does not have itself
				if (value.CompareTo(FirstNode.Value) == 0)
				{
					SkipListNode second = FirstNode.NextNodes[0];
					if (second == null)
						FirstNode = LastNode = null;
					else
					{
						for (int i = second.NextNodes.Count; i < FirstNode.NextNodes.Count; i++)
							second.NextNodes.Add(FirstNode.NextNodes[i]);
						FirstNode = second;
					}
					Count--;
					return true;
				}

				// Walk down from the highest list, unlinking the node from every list it belongs to
				SkipListNode node = FirstNode;
				SkipListNode removed = null;
				for (int height = (FirstNode.NextNodes.Count - 1); height >= 0; height--)
				{
					while (node.NextNodes[height] != null && value.CompareTo(node.NextNodes[height].Value) > 0)
						node = node.NextNodes[height];

					if (node.NextNodes[height] != null && value.CompareTo(node.NextNodes[height].Value) == 0)
					{
						removed = node.NextNodes[height];
						node.NextNodes[height] = removed.NextNodes[height];
					}
				}

				if (removed == null)
					return false;

				if (removed == LastNode)
					LastNode = node;
				Count--;
				return true;
			}
		}

		/// <summary>
		/// Inserts a set of values into the skip list.  This API can only be called when the inserted list is later in alpha-numeric sorting than the existing list (e.g. this.Last less-than or equal to item[0].  This
		/// means that Skip List can only be used as an append-only list.  This limitation is to enhance performance.
		/// </summary>
		public void AddRange(T[] values, bool valuesAreOrdered)
		{
			if (values == null) throw new ArgumentNullException("values");

			using (Lock.EnterWrite())
			{
				// If the values to insert are unordered, insert each one individually to prevent an exception being thrown
				if (valuesAreOrdered == false)
				{
					values.ForEach(v => Add(v));
					return;
				}

				if (values.Length == 0)
                    return;

				List<SkipListNode> levelNodes;
				bool isNewFirst;
				bool exists = Search(values[0], out levelNodes, out isNewFirst);

				// If the range of values being inserted already exist in the list, don't re-add them
				if (exists)
					throw new InvalidOperationException("When a range of values is added, they must not currently exist in the list.");

				IncreaseListSize(values.Length, levelNodes);

				for (var i = 0; i < values.Length; i++)
					Insert(values[i], levelNodes, (isNewFirst == true && i == 0));
			}
		}

		/// <summary>
		/// Enumerates all values after the specified "afterValue" argument.  If a value was not found that exactly
		/// matches the "afterValue" argument, the first value after that argument is returned.
		/// </summary>
		public IEnumerable<T> GetSubList(T afterValue)
		{
			using (Lock.EnterRead())
			{
				if (Count > 0)
				{
					// Search for the target list
					List<SkipListNode> levelNodes;
					bool isNewFirst;
					Search(afterValue, out levelNodes, out isNewFirst);

					// Iterate over the items from the bottom up until we find the key range
					SkipListNode node = (isNewFirst ? FirstNode : levelNodes[0].NextNodes[0]);

					// Enumerate all items from the start to the end of the specified key range
					while (node != null)
                    {
                        yield return node.Value;

						node = node.NextNodes[0];
                    }
				}
			}
		}

		/// <summary>
		/// Enumerates all the items between the start and end of a range.
		/// </summary>
		public IEnumerable<T> GetSubList(T start, T end)
		{
			using (Lock.EnterRead())
			{
				if (Count > 0)
				{
					// Search for the target list
					List<SkipListNode> levelNodes;
					bool isNewFirst;
					bool found = Search(start, out levelNodes, out isNewFirst);

					SkipListNode node;
					if (found)
						node = levelNodes[0];
					else
						node = (isNewFirst ? FirstNode : levelNodes[0].NextNodes[0]);

					// Enumerate all items from the start to the end of the specified key range
					while (node != null && node.Value.CompareTo(end) <= 0)
                    {
                        yield return node.Value;

						node = node.NextNodes[0];
                    }
				}
			}
		}

		/// <summary>
		/// Searches for a specific value in the skip list.  If the value is not found, the closest item that was found will be returned (dependent upon the closestBefore argument).  Either the closest item 
		/// before where the specified value could of if it existed, or the closes item after where the value specified could of existed.
		/// </summary>
		public bool Search(T value, bool closestBefore, out T closestFound)
		{
			using (Lock.EnterRead())
			{
				closestFound = default(T);

				// Nothing to find if the list is empty
				if (Count == 0)
					return false;

				// Perform an actual search for the specified value
				List<SkipListNode> levelNodes;
				bool isNewFirst;
				bool found = Search(value, out levelNodes, out isNewFirst);

				// If the value was equal to the first key, return the first key (because it was the closest before, or equal)
				if (isNewFirst)
				{
					if (closestBefore == false)
						closestFound = First;
				}

				// If the value was not found, return the closest key
				else if (found == false)
				{
					// Logic:  Return the closest node after the value.  If the closest before node was needed, return it's own inner value
					if (closestBefore == false)
					{
						if (levelNodes[0] != null && levelNodes[0].NextNodes[0] != null)
							closestFound = levelNodes[0].NextNodes[0].Value;
					}

					// Logic:  Return the closest node before the value (which is always the list 0, 0 node if it exists)
					else
						closestFound = levelNodes[0].Value;
				}
				else
					closestFound = levelNodes[0].Value;

				return found;
			}
		}

		#endregion

		#region "System.Collections.Generic.IEnumerable" Implementation

		/// <summary>
		/// Creates an enumerator that iterates through the collection a single element at a time.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
        {
			using (Lock.EnterRead())
			{
				SkipListNode node = FirstNode;

				while (node != null)
				{
					yield return node.Value;

					node = node.NextNodes.FirstOrDefault();
				}
			}
        }

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return this.GetEnumerator(); }

		#endregion

		#endregion

		#region Private Methods

		private bool Search(T value, out List<SkipListNode> levelNodes, out bool isFirst)
		{
			// Initialize the default skip list nodes to be returned
			levelNodes = new List<SkipListNode>(Height);
			InitializeList(levelNodes, Height);

			// If the list is empty, return immediately "false" (indicating the value requested does not exist in the list)
			isFirst = (Count == 0 || value.CompareTo(FirstNode.Value) < 0);
			if (isFirst == true)
				return false;

			// Initialize all default variables for locating the closest node in the list
			int height = (Height - 1);
			SkipListNode node = FirstNode;
			SkipListNode nodeBefore = null;
			int result = value.CompareTo(node.Value);
			int resultBefore = 0;

			// Search each list (from highest to lowest) based on the values in the list and the specified search value
			while (height >= 0)
			{
				while (node != null && result >= 0 /* search_value >= node.Value */)
				{
					/// If the value is found in the list, return the last list's  node as the value
					/// (so that the value can be displayed or updated in it's last list should it be needed)
					if (result == 0)
					{
						levelNodes[0] = node;
						return true;
					}

					// Iterate to the next node of the same list
					nodeBefore = node;
					resultBefore = result;
					node = node.NextNodes[height];

					// Retreive the compare result for the newly checked node
					if (node != null)
						result = value.CompareTo(node.Value);
				}

				/// If the value was found, return its node
				if (result == 0)
				{
					levelNodes[0] = node;
					return true;
				}

				/// Store the closest node found as it's previous value
				node = nodeBefore;
				result = resultBefore;

				/// Each list is an executable search path and the last node on the lowest list is the search response in addition to denoting if the value was found only in the
				/// lowest list because that is the semantics for the value to be connected to all of the other lists.
				levelNodes[height] = node;

				/// Move onto the next lowest list and continue iterating to find the closest value (if the exact value could not be found)
				height--;
			}

			/// The value was not found
			return false;
		}

		private int GetNewNodeLevel()
		{
			int max = (int)Math.Pow(2, Height);
			int random = Random.Next(1, max);

			int lastMax = max / 2;
			int lastMaxRestore = lastMax;
			int levels = 1;

			while (lastMax > 0)
			{
				if (random <= lastMaxRestore)
					break;
				else
				{
					lastMax /= 2;
					lastMaxRestore += lastMax;
					levels++;
				}
			}

			return levels;
		}

		private void InitializeList(List<SkipListNode> list, int count, SkipListNode node = null) 
		{
			for (int i = 0; i < count; i++)
				if (i < list.Count)
					list[i] = node;
				else
					list.Add(node);

		}

		/// <summary>
		/// Adds the very first node into the skip list and initializes the various properties of the list.
		/// </summary>
		private T AddInitialNode(T value)
		{
			FirstNode = LastNode = new SkipListNode(value);

			InitializeList(FirstNode.NextNodes, Height);
			Count++;

			// Return the value provided that was inserted
			return value;
		}

		private void IncreaseListSize(int count, List<SkipListNode> levelNodes)
        {
			// Increase the list's count and recalculate the height
			Count += count;
			var newHeight = (int)Math.Ceiling(Math.Log(Count, 2));

            // Add a new collection level if the list has grown in size
            if (newHeight > Height)
			{
				// Initialize the arrays of all existing levels
				int missingLevels = (newHeight - Height);
				Height = newHeight;
				for (int i = 0; i < missingLevels; i++)
				{
					FirstNode?.NextNodes?.Add(null);
					levelNodes.Add(FirstNode);
				}
			}
		}

        private void AddNewFirstNode(SkipListNode newNode, int newLevel, List<SkipListNode> levelNodes)
        {
			InitializeList(newNode.NextNodes, Height);

			if (FirstNode != null)
			{
				for (int levelIndex = (FirstNode.NextNodes.Count - 1); levelIndex >= 0; levelIndex--)
				{
					if (levelIndex < newLevel)
						newNode.NextNodes[levelIndex] = FirstNode;
					else
					{
						newNode.NextNodes[levelIndex] = FirstNode.NextNodes[levelIndex];
						FirstNode.NextNodes.RemoveAt(levelIndex);
					}
				}
			}
			else
				LastNode = newNode;

			FirstNode = newNode;
			InitializeList(levelNodes, levelNodes.Count, newNode);
		}

		private void AddNode(List<SkipListNode> levelNodes, SkipListNode newNode, int newLevel)
        {
			/// "For each level that the node participates in, attach the node to the next node
			/// of the node specified in the search path."
			for (int i = 0; i < newLevel; i++)
			{
				SkipListNode node = levelNodes[i];
				SkipListNode existing = node.NextNodes[i];

				// Set the new last node in the list (if it goes there)
				if (i == 0 && existing == null)
					LastNode = newNode;

				// Reset the current list's pointer to the next item
				node.NextNodes[i] = newNode;

				// Set the new node's pointer to the next node
				newNode.NextNodes.Add(existing);

				// Set the search path to the new node
				levelNodes[i] = newNode;
			}
		}

		private T Insert(T value, List<SkipListNode> levelNodes, bool isFirst)
        {
			// Create the new node to be inserted
			var newNode = new SkipListNode(value);

			// Determine which list the new node fits into
			int newLevel = GetNewNodeLevel();

			/// If the value has not been found, insert the new node into the list
			if (isFirst == true)
				AddNewFirstNode(newNode, newLevel, levelNodes);
			else
				AddNode(levelNodes, newNode, newLevel);

			// Return the value inserted (just incase the caller wants the added value that may of got converted)
			return newNode.Value;
		}

		#endregion
	}
}
