/*
 * Lays out per-level moving scan settings. Each SecondaryMovableScansConfig names a chained puzzle
 * and holds IntAndVectorList entries. These pair a puzzle and cluster index with a scan speed, a
 * position count and a list of points. Every constructor seeds its list with one default element.
 */
using LevelGeneration;
using System.Collections.Generic;
using UnityEngine;
using static UpdatedExtraSettings.ConfigFiles.Extras;

namespace UpdatedExtraSettings.ConfigFiles;

public class MovableScanConfig
{
    public uint LevelID { get; set; }
    public string internalName { get; set; }
    public bool internalEnabled { get; set; }
    public List<SecondaryMovableScansConfig> ScansInformation = new();
    public MovableScanConfig()
    {
        LevelID = 0;
        internalName = "Test";
        internalEnabled = false;
        ScansInformation = new() { new() };
    }
}
public class SecondaryMovableScansConfig
{
    public uint ChainedPuzzleID { get; set; }
    public List<IntAndVectorList> ScanPositions = new();
    public SecondaryMovableScansConfig()
    {
        ScanPositions = new() { new() };
        ChainedPuzzleID = 0;
    }
}

public class IntAndVectorList
{
    public float ScanSpeed { get; set; }
    public int AmountOfPositions { get; set; }
    public List<Vector3> ScanPoints = new();
    public int PuzzleIndex { get; set; }
    public int ClusterIndex { get; set; }
    public IntAndVectorList()
    {
        // Defaults to speed 3 and 24 positions, and ScanPoints starts with one zero vector.
        ScanSpeed = 3;
        AmountOfPositions = 24;
        ScanPoints = new() { new() };
    }
}
