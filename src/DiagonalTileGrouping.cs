/*
 * Diagonal corner bits are BL 1, BR 2, TL 4 and TR 8; each combined name is their sum, up to All
 * 15.
 */
using System;

[Flags]
public enum DiagonalTileGrouping { None, BL, BR, BR_BL, TL, TL_BL, TL_BR, TL_BR_BL,
                                     TR, TR_BL, TR_BR, TR_BR_BL, TR_TL, TR_TL_BL, TR_TL_BR, All };
