/*
 * Link click arguments that resolve their target from the clicked cell, and a shared, process-wide
 * set of visited link targets.
 */
using System;
using Resco.Controls;
using System.Collections;

namespace Resco.Controls
{
  

    public class LinkEventArgs : CellEventArgs
    {
        public string Target;

        public LinkEventArgs(Row r, Cell c, int ri, int ci, int yoff)
            : base(r, c, ri, ci, yoff)
        {
            // The event's cell must be a LinkCell, or the cast throws.
            Target = ((LinkCell)Cell).GetLink(CellData);
        }
    }
  

    class Links
    {
        static Hashtable sVisited;

        static Links()
        {
            sVisited = new Hashtable();
        }

        public Links()
        {
        }

        public static void AddLink(string target)
        {
            // Null or empty targets are ignored and duplicates are stored once.
            if (target != null && target.Length > 0 && !sVisited.Contains(target))
                sVisited.Add(target, null);
        }

        public static bool IsVisited(string target)
        {
           return sVisited.Contains(target);
        }

        /// <summary>
        /// Returns the live shared table, so changes through it affect every caller.
        /// </summary>
        public static Hashtable Visited
        {
            get {return sVisited; }
        }
    }
}
