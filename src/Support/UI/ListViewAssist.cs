using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Support.UI{			
	/// <summary>
	/// This class provides support functions that facilitate using list views.
	/// </summary>
	public class ListViewAssist
	{
		/// <summary>
		/// Private constructor.
		/// </summary>
		ListViewAssist(){}

		/// <summary>
		/// Method for moving the selected list view items up/down a list view.
		/// </summary>
		public static void MoveListViewItems(ListView lv, int nAmount)
		{
			// Moves the selected items by nAmount places: negative moves up, positive down, zero
			// changes nothing. Items already packed against the end they move toward stay put.
			ArrayList alList = null;
			ListViewItem lvi = null;
			bool bInserted = false;
			int nIndex = 0;
			int nComparisonIndex = 0;
			int nStartIndex = -1;

			// If nothing is selected, don't bother.
			if( 0 >= lv.SelectedItems.Count )
				return;

			alList = new ArrayList();

			// Organize array of items to move by listview position
			// from least to greatest.
			for( int i = 0; i < lv.SelectedItems.Count; i++ )
			{
				bInserted = false;
				for( int j = 0; j < alList.Count; j++ )
				{
					if( lv.SelectedItems[i].Index <
						((ListViewItem)alList[j]).Index )
					{
						alList.Add( lv.SelectedItems[i] );
						bInserted = true;
					}
				}

				if( !bInserted )
					alList.Add( lv.SelectedItems[i] );
			}

            // Accomodate adjustments.
            if( 0 > nAmount )
            {
                // Check item is first.
                // Exit case for attempt to move first item up.
                if( 0 == ((ListViewItem)alList[0]).Index )
                {
                    // Check other items index.
                    for( int i = 1; i < alList.Count; i++ )
                    {
                        // Entries whose indexes 0, 1, ... match their positions already sit at the
                        // top. With indexes 0, 1 and 4, moving starts at the third entry. If all
                        // match, nothing moves.
                        if( ((ListViewItem)alList[i]).Index != i )
                        {
                            nStartIndex = i;
                            break;
                        }
                    }
					if( -1 == nStartIndex )
						return;
                }
                else
                    nStartIndex = 0;
            }
            else if( 0 < nAmount )
            {
                // Check item is last.
                // Exit case for attempt to move last item down.
                if( (lv.Items.Count-1) == ((ListViewItem)alList[alList.Count-1]).Index )
                {
                    // Check other items index.
                    nComparisonIndex = ((lv.Items.Count-1)-1);
                    // Same check from the bottom. With 10 items and indexes 3, 8 and 9, moving
                    // starts at the first entry.
                    for( int i = alList.Count-2; i > -1; i-- )
                    {
                        if( ((ListViewItem)alList[i]).Index != nComparisonIndex )
                        {
                            nStartIndex = i;
                            break;
                        }
                        nComparisonIndex--;
                    }
					if( -1 == nStartIndex )
						return;
                }
                else
                    nStartIndex = (alList.Count-1);
            }

            // Move selection loop.
            if( 0 < nAmount )
            {
                // Walks from the last entry backwards, the reverse of the upward loop.
                for(; -1 < nStartIndex; nStartIndex-- )
                {
                    lvi = ((ListViewItem)alList[nStartIndex]);
                    nIndex = lvi.Index;
                    // Removing first shifts later indexes down by one, so the insert position
                    // counts from the shortened list.
                    lv.Items.RemoveAt( nIndex );
                    // Kept above the places that the selected items below it need.
                    lv.Items.Insert( Math.Min( (nIndex+nAmount), lv.Items.Count-(alList.Count-1-nStartIndex) ), lvi );
                }
            }
            if( 0 > nAmount )
            {
                for(; nStartIndex < alList.Count; nStartIndex++ )
                {
                    lvi = ((ListViewItem)alList[nStartIndex]);
                    nIndex = lvi.Index;
                    lv.Items.RemoveAt( nIndex );
                    // Kept below the places that the selected items above it need.
                    lv.Items.Insert( Math.Max( (nIndex+nAmount), nStartIndex ), lvi );
                }
            }
		}

		/// <summary>
		/// Add a column to a list view.
		/// </summary>
		public static ColumnHeader AddColumn( string sHeader, int nWidth, ListView lView )
		{
			ColumnHeader ch = new ColumnHeader();

			ch.Text = sHeader;
			ch.Width = nWidth;

			lView.Columns.Add( ch );
			return ch;
		}

		/// <summary>
		/// Resize column headers automatically.
		/// </summary>
		public static void ResizeColumnHeaders( ListView lvInput )
		{
			float [] arrayWidthPercents = null;
			int nOverallWidth = 0;
			Size zClientSize;

			if( 0 == lvInput.Columns.Count )
				return;

			zClientSize = lvInput.ClientSize;
			if( 0 == zClientSize.Width )
				return;

			// Hidden while columns change, and shown again only if it was visible before.
			bool bVisible = lvInput.Visible;
			if( bVisible )
				lvInput.Visible = false;
			lvInput.SuspendLayout();

			// Allocate memory.
			arrayWidthPercents = new float[ lvInput.Columns.Count ];

			// Get overall width.
			for( int i = 0; i < lvInput.Columns.Count; i++ )
				nOverallWidth += lvInput.Columns[i].Width;

			// Calculate the percent each column is of the overall width.
			for( int i = 0; i < lvInput.Columns.Count; i++ )
				arrayWidthPercents[i] =
					((float)lvInput.Columns[i].Width / (float)nOverallWidth);

			// Resize each column relative to the overall client width.
			for( int i = 0; i < lvInput.Columns.Count; i++ )
				lvInput.Columns[i].Width =
					(int)(arrayWidthPercents[i] * lvInput.ClientSize.Width);

			lvInput.ResumeLayout();
			if( bVisible )
				lvInput.Visible = true;
		}
	}
}
