/*
 * Time groups with fixed numeric values, with Master as zero.
 */
using RalteNex;
using UnityEngine;

public enum TimeGroupEnum {
    Master = 0,
    Gui = 1,
    Game = 2,
}
