/*
 * Equality comparer that treats two GroupListDataModel items as equal when their group_name
 * strings match.
 */
using System.Collections.Generic;

namespace ObriTo
{
    class GroupCompare : IEqualityComparer<GroupListDataModel>
    {
        public bool Equals(GroupListDataModel p1, GroupListDataModel p2)
        {
            // String == is ordinal and case-sensitive, and two null names count as equal.
            return p1.group_name == p2.group_name;
        }

        public int GetHashCode(GroupListDataModel p)
        {
            // The hash is taken from group_name, matching Equals.
            return p.group_name == null ? 0 : p.group_name.GetHashCode();
        }
    }
}
