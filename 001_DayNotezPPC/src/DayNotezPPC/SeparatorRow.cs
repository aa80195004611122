/*
 * A grid row that stores a date and its own collection of child rows, and also serves as a
 * comparer that orders separator rows by that date. The sort direction is read from the global
 * ShowNewestFirst option at each comparison, so changing that option reverses any later sort.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Resco.Controls;

namespace DayNotezPPC
{
    public class SeparatorRow : Row, IComparer
    {      
        public RowCollection ChildRows;
        protected DateTime m_SeparatorDate = new DateTime();

        public SeparatorRow(int templateIndex, int selectedTemplateIndex, int fieldCount)
            : base(templateIndex, selectedTemplateIndex, fieldCount)
        {
            ChildRows = new RowCollection(null);
        }

        public SeparatorRow(DateTime date, int templateIndex, int selectedTemplateIndex, int fieldCount)
            : base(templateIndex, selectedTemplateIndex, fieldCount)
        {
            SeparatorDate = date;
            ChildRows = new RowCollection(null);
        }

        public DateTime SeparatorDate
        {
            get { return m_SeparatorDate; }
            set { m_SeparatorDate = value; }
        }
    
        #region IComparer Members

        /// <summary>
        /// Both arguments are cast to SeparatorRow, so any other type throws InvalidCastException.
        /// Swapping x and y reverses the order: with newest-first set, a later date sorts ahead of
        /// an earlier one.
        /// </summary>
        int IComparer.Compare(object x, object y)
        {
            if (DayNotezOptions.Options.ShowNewestFirst)
            {
                return DateTime.Compare(((SeparatorRow)y).SeparatorDate, ((SeparatorRow)x).SeparatorDate);
            }
            else
            {
                return DateTime.Compare(((SeparatorRow)x).SeparatorDate, ((SeparatorRow)y).SeparatorDate);
            }
        }

        #endregion
    }
}
