/*
 * A plain data holder that pairs a numeric id, a title and an icon string with a Type value.
 */
using System;

namespace SELDERIA.Helpers
{
    public class MasterPageItem
    {
        public int nId { get; set; }
        public string Title { get; set; }
        public string Icon { get; set; }
        public Type TargetType { get; set; }
    }
}
