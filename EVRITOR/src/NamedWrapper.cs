/*
 * Pairs a non-null item with a non-empty name; ToString returns the name, so code that shows
 * objects through ToString shows the name.
 */
using System;

namespace EVRITOR
{

	public class NamedWrapper<T> where T : class
	{
		private T m_WrappedItem;
		private string m_Name;

		public NamedWrapper( T item, string name )
		{
			if( item == null )
				throw new System.ArgumentNullException( "item" );
			// An empty name also throws ArgumentNullException, not ArgumentException.
			if( string.IsNullOrEmpty( name ) )
				throw new System.ArgumentNullException( "name" );
			m_WrappedItem = item;
			m_Name = name;
		}

		public override string ToString()
		{
			return m_Name;
		}

		public T Item { get { return m_WrappedItem; } }
		public string Name { get { return m_Name; } }

	}

}
