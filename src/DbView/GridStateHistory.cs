using System;
using System.Collections;
using System.Data;

namespace DbView
{
	public class GridStateHistory
	{
		ArrayList m_list;
		int m_pos_in_list;
		int m_last_seq;

		public override string ToString()
		{
			string buff = "--- Grid State List -------\n";
			foreach( GridState item in m_list )
			{
				buff = buff + item.ToString() + "\n";
			}
			return buff;
		}

		public GridStateHistory()
		{
			m_list = new ArrayList();
			m_pos_in_list = 0;
			m_last_seq = 0;
		}

		private void trace( string tag )
		{
		}

		private void trace( string tag, int pos )
		{
		}

		public GridState findInList( GridState NewState )
		{
			if( m_list.Count == 0 )
				return null;

			foreach( GridState item in m_list )
			{
				if( NewState.CompareTo( item )==0 )
					return item;
			}
			return null;
		}
		/// <summary>
		/// sequence number is unique to each state object
		/// </summary>
		public GridState findInList( int iSeq )
		{
			if( m_list.Count == 0 )
				return null;

			foreach( GridState item in m_list )
			{
				if( item.m_seq == iSeq )
					return item;
			}
			return null;
		}

		public void add( GridState state )
		{
			GridState knownState = findInList( state );
			// The sequence number is incremented on every add, including a repeat, so the numbers
			// stay unique and rising.
			m_last_seq++;

			// Only unseen states are stored; a repeat keeps its first entry, and that entry gets
			// the new sequence number, marking it as most recently used.
			if( knownState == null )
			{
				m_list.Add( state );
				knownState = state;
			}

			// Restamping a known state means each distinct state appears once, carrying the number
			// of its latest visit.
			knownState.m_seq = m_last_seq;
		}

		public DataTable getAllHistory()
		{
			DataTable table=new DataTable("History");
			System.Data.DataColumn id = new System.Data.DataColumn("id", typeof(int));
			System.Data.DataColumn conn = new System.Data.DataColumn("Connection", typeof(string));
			System.Data.DataColumn typ = new System.Data.DataColumn("View", typeof(string));
			System.Data.DataColumn sql = new System.Data.DataColumn("Text", typeof(string));

			//Add Columns to the table
			table.Columns.Add(id);
			table.Columns.Add(conn);
			table.Columns.Add(typ);
			table.Columns.Add(sql);

			// bubble sort
			// dont want to move actual struct, just indexes 
			// so create an index array to start with...
			int iCount = 0;
			int ix2 = 0;
			// The sort works on indexes so that m_list keeps its insertion order, which findInList
			// depends on.
			int[] mySorter = new int[ m_list.Count ];
			for( iCount = 0; iCount < m_list.Count; iCount++ ) 
			{
				mySorter[ iCount ] = iCount;
			}

			// ...do the sorting
			for( iCount = 0; iCount < m_list.Count; iCount++ ) 
			{
				// This is a selection-style pass over indexes; after pass iCount, slot iCount
				// holds the highest remaining sequence number, so rows come out newest first.
				for( ix2 = iCount; ix2 < m_list.Count; ix2++ ) 
				{
					if( ((GridState) m_list[ mySorter[ ix2 ] ]).m_seq >
						((GridState) m_list[ mySorter[ iCount ] ]).m_seq )
					{ // if this element is higher then the one we are comparing to
						int iTemp = mySorter[ ix2 ]; // remember the current higher index
						mySorter[ ix2 ] = mySorter[ iCount ]; // swap the 2 indexes
						mySorter[ iCount ]=iTemp;
					}
				}
			}

			// copy the table in relevant order
			for( iCount = 0; iCount < m_list.Count; iCount++ ) 
			{
				GridState item = (GridState) m_list[ mySorter[ iCount ] ];
				DataRow NextRow = table.NewRow();
				// The id column shows the sequence number of the latest visit, not the row's
				// position.
				NextRow[ 0 ] = item.m_seq;
				NextRow[ 1 ] = item.m_connection_tag;
				NextRow[ 2 ] = item.decodeSpecial();
				NextRow[ 3 ] = item.m_search_text;
				table.Rows.Add( NextRow );
			}
			return table;
		}
	}
}
