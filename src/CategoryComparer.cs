/*
 * Orders CategoryItem objects by CategoryName through IComparer, in the direction held by the
 * public SortOrder field; the constructor sets it to Ascending.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace PELDEBEX.Client.Entity
{
	/*
	 * 以類別名稱排序
	 *		遞增 Ascending
	 *		遞減 Descending
	 *		不排序 None
	 */
	public class CategoryComparer : IComparer
	{
		public SortOrder SortOrder;

		public CategoryComparer()
                {
                        SortOrder = SortOrder.Ascending;
                }

                public int Compare(object x, object y)
		{
			// Any argument whose exact runtime type is not CategoryItem, subclasses included,
			// gives -1.
			if (x.GetType() != typeof(PELDEBEX.Client.Framework.Business.CategoryItem))
			{
				return -1;
			}
			if (y.GetType() != typeof(PELDEBEX.Client.Framework.Business.CategoryItem))
			{
				return -1;
			}
			PELDEBEX.Client.Framework.Business.CategoryItem x1 = (PELDEBEX.Client.Framework.Business.CategoryItem)x;
			PELDEBEX.Client.Framework.Business.CategoryItem y1 = (PELDEBEX.Client.Framework.Business.CategoryItem)y;

			switch (this.SortOrder)
			{
				case SortOrder.Ascending:
					return x1.CategoryName.CompareTo(y1.CategoryName);
				case SortOrder.Descending:
					// Swapping the operands reverses the order: names "A" and "B" give a positive
					// result.
					return y1.CategoryName.CompareTo(x1.CategoryName);
				// Returning 0 treats every pair as equal.
				case SortOrder.None:
				default:
					return 0;
			}
		}

	}
}
