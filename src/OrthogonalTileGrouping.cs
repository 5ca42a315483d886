using System;
using System.Runtime.CompilerServices;

/*
 Neighbour orientation
     T
   L B R
 
 */
[Flags]
public enum OrthogonalTileGrouping { None, B, L, LB, R, RB, RL, RLB, T, TB, TL, TLB, TR, TRB, TRL, All};
