/*
 * Guards a Dictionary with a ReaderWriterLockSlim: the indexer setter, Add and Remove take the
 * write lock, the other members take the read lock, and each lock is released in a finally block.
 * Because the lock forbids recursion, a callback given to ExecuteOnKeys or ReturnMatchedKeyOrNull
 * that calls back into the same instance throws LockRecursionException instead of deadlocking.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace Raltero.Utils
{
	public class RalteroConcurrentDictionary<TKey,TValue>
	{		
		private readonly Dictionary<TKey,TValue> m_dictionary;
		private ReaderWriterLockSlim m_lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

		public RalteroConcurrentDictionary()
		{
			m_dictionary = new Dictionary<TKey, TValue>();
		}

		/// <summary>
		/// The setter adds a missing key or overwrites an existing one, whereas Add throws
		/// ArgumentException for a key that is already present.
		/// </summary>
		public TValue this[TKey key]
		{
			set
			{
				m_lock.EnterWriteLock();
				try
				{
					m_dictionary[key] = value;
				}
				finally
				{
					m_lock.ExitWriteLock();
				}
			}
		}

		public Dictionary<TKey,TValue>.KeyCollection Keys
		{
			get
			{
				m_lock.EnterReadLock();
				try
				{
					// The keys of a copy, so enumerating them after the lock is released is safe.
					return new Dictionary<TKey, TValue>(m_dictionary).Keys;

				}
				finally
				{
					m_lock.ExitReadLock();
				}
			}
		}

		public void Add(TKey key, TValue value)
		{
			m_lock.EnterWriteLock();
			try
			{
				m_dictionary.Add(key,value);
			}
			finally
			{
				m_lock.ExitWriteLock();
			}
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			m_lock.EnterReadLock();
			try
			{
				return m_dictionary.TryGetValue(key, out value); 
			}
			finally
			{
				m_lock.ExitReadLock();
			}
		}

		public bool Remove(TKey key)
		{
			m_lock.EnterWriteLock();
			try
			{
				return m_dictionary.Remove(key); 
			}
			finally
			{
				m_lock.ExitWriteLock();
			}
		}

		public bool ContainsKey(TKey key)
		{
			m_lock.EnterReadLock();
			try
			{
				return m_dictionary.ContainsKey(key);
			}
			finally
			{
				m_lock.ExitReadLock();
			}
		}


		/// <summary>
		/// The callback runs while the read lock is held, so writers wait until every key has been
		/// visited.
		/// </summary>
		public void ExecuteOnKeys(Action<TKey> function)
		{
			m_lock.EnterReadLock();
			try
			{
				foreach (var item in m_dictionary.Keys)
				{
					function(item);
				}
			}
			finally
			{
				m_lock.ExitReadLock();
			}
		}

		/// <summary>
		/// Returns the first key the predicate accepts, boxed as object, or null when none match;
		/// the order follows the dictionary's enumeration.
		/// </summary>
		public object ReturnMatchedKeyOrNull(Func<TKey, bool> function)
		{
			m_lock.EnterReadLock();
			try
			{
				foreach (var item in m_dictionary.Keys)
				{
					if(function(item)) 
						return item;
				}
				return null;
			}
			finally
			{
				m_lock.ExitReadLock();
			}
		}


	}
}
