/*
 * Describes one menu entry by title and icon, a target Type, and location and class ids.
 */
using System;

namespace TelveTia.MenuItems
{
    public class MasterPageItem
    {
        public string Title { get; set; }
        public string Icon { get; set; }
        public Type TargetType { get; set; }
        public int LocationId { get; set; }
        public int ClassId { get; set; }
    }
}
