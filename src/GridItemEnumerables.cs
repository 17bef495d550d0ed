/*
 * Extension methods that flatten a property grid's item tree into one depth-first sequence. Each
 * item comes before its descendants. The PropertyGrid overload starts from the selected item's
 * children and hands the recursion to the GridItem overload.
 */
using System.Collections.Generic;
using System.Windows.Forms;

public static class GridItemEnumerables
{
   public static IEnumerable<GridItem> EnumerateGridItems(this PropertyGrid pg)
   {
      // SelectedGridItem itself is never yielded. A branch ends at items whose child collection is
      // null or empty.
      foreach (GridItem eachCategory in pg.SelectedGridItem.GridItems)
      {
         yield return eachCategory;

         if (eachCategory.GridItems != null && eachCategory.GridItems.Count > 0)
            foreach (GridItem eachDescription in eachCategory.EnumerateGridItems())
               yield return eachDescription;
      }
   }

   public static IEnumerable<GridItem> EnumerateGridItems(this GridItem gridItem)
   {
      foreach (GridItem eachCategory in gridItem.GridItems)
      {
         yield return eachCategory;

         if (eachCategory.GridItems != null && eachCategory.GridItems.Count > 0)
            foreach (GridItem eachDescription in eachCategory.EnumerateGridItems())
               yield return eachDescription;
      }
   }
}
