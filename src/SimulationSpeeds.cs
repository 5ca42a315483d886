/*
 * Simulation speed steps, numbered from Stop 0 to Normal 4.
 */
using System;
using UnityEngine;

public enum SimulationSpeeds { Stop, Quarter, Half, ThreeQuarters, Normal };
