/*
 * Plain data holder pairing a name with an integer array, empty by default.
 */
using UnityEngine;

public class PackInfo
{
    public string name;
    public int[] blocks = {};
}
