using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Nornenia.UI
{
	/// <summary>
	/// A ListView whose column widths and display order can be stored and restored as
	/// comma-separated text. Each entry follows Columns order.
	/// </summary>
	public class CustomListView : System.Windows.Forms.ListView
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Selects which column value GetPropertiesValue and SetPropertiesValue read or write.
		/// </summary>
		private enum CustomProperties 
		{
			DisplayIndexes,
			ColumnWidths,
		}

		public CustomListView()
		{
			InitializeComponent();
		}

		public CustomListView( System.ComponentModel.IContainer container )
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			// container.Add throws if container is null.
			InitializeComponent();
		}

		[DefaultValue("")]
		public string DisplayIndexes
		{ 
			// With no columns the result is an empty string.
			get { return this.GetPropertiesValue(CustomProperties.DisplayIndexes); } 
			set { this.SetPropertiesValue(CustomProperties.DisplayIndexes, value); }
		}
		
		[DefaultValue("")]
		public string ColumnWidths
		{ 
			get { return this.GetPropertiesValue(CustomProperties.ColumnWidths); } 
			set { this.SetPropertiesValue(CustomProperties.ColumnWidths, value); }
		}

		/// <summary>
		/// Builds one comma-separated entry per column in Columns order. For example, widths 100,
		/// 50 and 75 give "100,50,75".
		/// </summary>
		private string GetPropertiesValue( CustomProperties cp )
		{
			string result=string.Empty;

			for( int ndx=0; ndx<this.Columns.Count; ndx++ )
			{
				if( CustomProperties.ColumnWidths.Equals(cp) ) {
					result+=(this.Columns[ndx].Width.ToString());
					result+=(",");
				}
				else if( CustomProperties.DisplayIndexes.Equals(cp) ) {
					result+=(this.Columns[ndx].DisplayIndex.ToString());
					result+=(",");
				}
			}

			// This removes the trailing comma left by the loop.
			result=result.TrimEnd(',');

			return result;
		}


		/// <summary>
		/// Applies entries by position. Missing or non-integer entries leave that column unchanged,
		/// and extra entries are ignored. A null value throws in Split.
		/// </summary>
		private void SetPropertiesValue( CustomProperties cp, string value )
		{
			string[] values=value.Split(',');
			int[] targets=new int[this.Columns.Count];
			ColumnHeader[] columns=new ColumnHeader[this.Columns.Count];
			int count=0;

			for( int ndx=0; ndx<this.Columns.Count; ndx++ )
			{
				int v;

				if( ndx<values.Length && int.TryParse(values[ndx],out v) )
				{
					if( CustomProperties.ColumnWidths.Equals(cp) ) {
						this.Columns[ndx].Width=v;
					}
					else if( CustomProperties.DisplayIndexes.Equals(cp) ) {
						targets[count]=v;
						columns[count++]=this.Columns[ndx];
					}
				}
			}

			// Display indexes are assigned in ascending order of their value, so each move leaves
			// the columns already placed where they are.
			Array.Sort(targets, columns, 0, count);
			for( int ndx=0; ndx<count; ndx++ )
			{
				columns[ndx].DisplayIndex=targets[ndx];
			}
		
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
