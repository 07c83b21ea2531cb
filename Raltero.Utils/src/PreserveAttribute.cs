/*
 * An empty marker attribute with no members and no declared usage limits.
 */
using System;

namespace Raltero.Utils
{
    public class PreserveAttribute : Attribute { }

}
