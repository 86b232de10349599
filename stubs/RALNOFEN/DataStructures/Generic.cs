// Working replacement of the RALNOFEN tools library: generic containers (depletable bag, ring buffer, constructing pool).
using System;
using System.Collections;
using System.Collections.Generic;

namespace RALNOFEN.DataStructures.Generic
{
    // A bag of values drawn at random without replacement; Reset (or AutoRefill when empty) puts them all back.
    public class DepletableBag<T> : IEnumerable<T>
    {
        private readonly List<T> values = new List<T>();
        private readonly List<T> available = new List<T>();
        private readonly Random randomizer;

        public bool AutoRefill { get; set; }
        public int Count => available.Count;
        public int TotalCount => values.Count;

        public DepletableBag() : this((Random)null) { }

        public DepletableBag(Random randomizer)
        {
            this.randomizer = randomizer ?? new Random(Mathematics.CustomRandom.Next());
        }

        public DepletableBag(IEnumerable<T> values, bool autoRefill = false, Random randomizer = null) : this(randomizer)
        {
            AutoRefill = autoRefill;
            foreach (T value in values)
            {
                Add(value);
            }
        }

        public void Add(T value)
        {
            values.Add(value);
            available.Add(value);
        }

        public T PopNext()
        {
            if (available.Count == 0)
            {
                if (!AutoRefill || values.Count == 0)
                {
                    throw new InvalidOperationException("The bag is empty");
                }
                Reset();
            }
            int index = randomizer.Next(available.Count);
            T value = available[index];
            available.RemoveAt(index);
            return value;
        }

        public bool TryPopNext(out T value)
        {
            if (available.Count == 0 && !AutoRefill)
            {
                value = default;
                return false;
            }
            value = PopNext();
            return true;
        }

        // Puts one drawn value back into the bag.
        public void ReplenishValue(T value) => available.Add(value);

        public void Reset()
        {
            available.Clear();
            available.AddRange(values);
        }

        public IEnumerator<T> GetEnumerator() => values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // Keeps the last Capacity values added; index 0 (Head) is the most recent.
    public class RingBuffer<T> : IEnumerable<T>
    {
        private readonly T[] items;
        private int head = -1;

        public int Count { get; private set; }
        public int Capacity => items.Length;

        public RingBuffer(int capacity)
        {
            items = new T[Math.Max(1, capacity)];
        }

        public void Add(T value)
        {
            head = (head + 1) % items.Length;
            items[head] = value;
            Count = Math.Min(Count + 1, items.Length);
        }

        public T Head => this[0];

        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                {
                    throw new IndexOutOfRangeException();
                }
                return items[(head - index + items.Length) % items.Length];
            }
        }

        public void Clear()
        {
            Count = 0;
            head = -1;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // A pool that builds new items on demand and reuses checked-in ones.
    public class ConstructingPool<T>
    {
        private readonly Func<T> constructor;
        private readonly Stack<T> available = new Stack<T>();
        private readonly List<T> checkedOut = new List<T>();

        public Action<T> onCheckIn;
        public Action<T> onCheckOut;

        public ConstructingPool(Func<T> constructor)
        {
            this.constructor = constructor;
        }

        public int CheckedOutCount => checkedOut.Count;

        public T CheckOut()
        {
            T item = available.Count > 0 ? available.Pop() : constructor();
            checkedOut.Add(item);
            onCheckOut?.Invoke(item);
            return item;
        }

        public void CheckIn(T item)
        {
            if (checkedOut.Remove(item))
            {
                onCheckIn?.Invoke(item);
                available.Push(item);
            }
        }

        public void CheckInAll()
        {
            foreach (T item in checkedOut.ToArray())
            {
                CheckIn(item);
            }
        }
    }
}
