/*
 * Keeps a browser-like back/forward list of GridState objects, with m_pos_in_list marking the
 * current one. Adding while positioned before the end discards the forward states. Every accepted
 * add is also passed to a GridStateHistory, which keeps one entry per distinct state for the full
 * history table.
 */
using System;
using System.Collections;
using System.Data;

namespace DbView
{
	public class GridStateList
	{
		
		GridStateHistory m_History;
		ArrayList m_list;
		/// <summary>
		/// Index of the current state; it is also 0 for an empty list, so 0 means either empty or
		/// at the first state.
		/// </summary>
		int m_pos_in_list;

		public override string ToString()
		{
			string buff = "--- Grid State List -------\n";
			foreach( GridState item in m_list )
			{
				buff = buff + item.ToString() + "\n";
			}
			return buff;
		}

		public GridStateList()
		{
			m_list = new ArrayList();
			m_pos_in_list = 0;

			m_History = new GridStateHistory();
		}

		public GridStateHistory History
		{
			get{ return m_History;}
		}

		private void trace( string tag )
		{
		}

		private void trace( string tag, int pos )
		{
		}

		/// <summary>
		/// Only the last entry is compared, so only consecutive duplicates are rejected.
		/// </summary>
		bool okToAdd( GridState NewState )
		{
			if( m_list.Count == 0 )
				return true;

			int ix = m_list.Count - 1;
			GridState item = (GridState) m_list[ ix ];

			if( NewState.CompareTo( item ) != 0 )
				return true;

			return false;
		}
		bool okToInsertAfter( GridState NewState, int iPos )
		{
			// dont insert if after last element
			if( iPos >= m_list.Count - 1 )
				return false;

			GridState item = (GridState) m_list[ iPos ];

			if( NewState.CompareTo( item ) != 0 )
				return true;

			return false;
		}

		public void add( GridState state )
		{
			trace( "pre-add" );
			// Also true on an empty list, since 0 >= -1.
			if( m_pos_in_list >= m_list.Count - 1 )
			{
				if( okToAdd( state ) )
				{
					trace( "add to end" );
					m_list.Add( state );
					m_pos_in_list = m_list.Count - 1;

					m_History.add( state );
				}
				else
					trace( "same as last state" );
			}
			else
			{
				// Example: list A,B,C,D at position 1 (B); adding E moves to 2, giving A,B,E,C,D,
				// then the loop trims it to A,B,E.
				if( okToInsertAfter( state, m_pos_in_list ) )
				{
					trace( "insert" );
					m_pos_in_list++;
					m_list.Insert( m_pos_in_list, state );

					while( m_list.Count > m_pos_in_list + 1 )
						m_list.RemoveAt( m_pos_in_list + 1 );

					m_History.add( state );
				}
				else
					trace( "same as last state" );
			}
			trace( "post-add" );
			trace( ToString() );
		}

		public GridState back()
		{
			trace( "pre-back()" );
			if( m_pos_in_list <= 0 ) // empty or at first state
				return null;

			m_pos_in_list--;
			trace( "post-back()", m_pos_in_list );
			return (GridState) m_list[ m_pos_in_list ];
		}
		/// <summary>
		/// Skips states whose connection tag differs. If none match, the position is left at 0 and
		/// null is returned, so a failed search still moves the position.
		/// </summary>
		public GridState back( string conn_tag )
		{
			trace( "back(conn)" );
			for(;;)
			{
				// empty or at start of list
				if( m_pos_in_list <= 0 )
					return null;

				m_pos_in_list--;
				GridState state = (GridState) m_list[ m_pos_in_list ];
				if( state.m_connection_tag.CompareTo( conn_tag ) == 0 )
					return state;
			}
		}

		public GridState forward()
		{
			trace( "pre-forward" );
			if( m_pos_in_list >= m_list.Count - 1 )
				return null;

			m_pos_in_list++;
			trace( "post-forward" );
			return (GridState) m_list[ m_pos_in_list ];
		}

		public void updateRowState( int iRow )
		{
			if( m_pos_in_list < 0 || m_pos_in_list >= m_list.Count )
				return;

			GridState item = (GridState) m_list[ m_pos_in_list ];
			// Writes into the state object held in the list, so any other holder of the same
			// reference sees the row too.
			item.m_grid_row = iRow;
		}

		/// <summary>
		/// list of 15 most recent states, (excluding the current one)
		/// </summary>
		/// <returns>array of strings</returns>
		public string[] getHistoryMemoList()
		{
			const int LIMIT = 15;
			// Example: at position 3 the size is 3, holding indices 2,1,0; at position 20 it is
			// capped at 15, holding 19 down to 5; at position 0 the array is empty.
			int iStateCount = m_pos_in_list - 1;
			int iSize = iStateCount < LIMIT ? iStateCount + 1 : LIMIT;

			string[] rc = new string[ iSize ];

			for( int ix = m_pos_in_list - 1, i = 0; ix >= 0 && i < LIMIT; ix-- )
			{
				rc[ i++ ] = ((GridState)m_list[ ix ]).ToString();
			}

			return rc;
		}

		/// <summary>
		/// Steps back one state at a time, comparing ToString text. With no match the loop ends on
		/// null with the position at 0.
		/// </summary>
		public GridState goBackTo( string strStateMemo )
		{
			GridState state;

			for( state = back(); state != null; state = back() )
			{
				if( strStateMemo.CompareTo( state.ToString() )==0 )
					return state;
			}

			return state; // will probably be null
		}

		public DataTable getAllHistory()
		{
			return m_History.getAllHistory();
		}
	}
}
