// Stand-in for UnityEngine.Scripting (Unity engine): Preserve only marks code that stripping must keep.
using System;

namespace UnityEngine.Scripting
{
    public class PreserveAttribute : Attribute
    {
    }
}
