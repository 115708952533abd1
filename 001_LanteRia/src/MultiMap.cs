/*
 * Groups values under int keys, each key owning one list; Add appends, so duplicates are kept in
 * insertion order.
 */
using System.Collections;
using System.Collections.Generic;

	public class MultiMap<V>
	{
		readonly Dictionary<int, List<V>> _dictionary = new Dictionary<int, List<V>>();

		public void Add(int key, V value)
		{		
			List<V> vl;

			if (this._dictionary.TryGetValue(key, out vl))
			{
				vl.Add(value);
			}
			else
			{
				vl = new List<V>();
				vl.Add(value);
				this._dictionary[key] = vl;
			}
		}
		public IEnumerable<int> Keys{ get { return this._dictionary.Keys; } }
				
		/// <summary>
		/// A missing key gets an empty list stored, so even reading an absent key adds it to Keys.
		/// </summary>
		public List<V> this[int key]
		{		
			get
			{
				List<V> vl;
				
				if (!_dictionary.TryGetValue(key,out vl))
				{
					vl = new List<V>();
					this._dictionary[key] = vl;
				}
				
				return vl;
			}
		}
	}
