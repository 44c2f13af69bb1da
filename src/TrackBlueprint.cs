/*
 * Builds the ordered list of section blueprint instances for one track from a blueprint asset. The
 * asset lists start, middle and finish section blueprints. GenerateSections first adds the start
 * sections in order, unless NoStartLine is given, then draws random middle sections until the
 * remaining distance no longer exceeds the total finish length, then appends the finish sections.
 * Every instance is taken from a pool and given a seed drawn from a System.Random built from the
 * caller's seed. Each run clears the pool's previous results first.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Random = System.Random;

/// <summary>
/// CreateAssetMenu lets the blueprint be created as an asset from the editor's Assets menu.
/// </summary>
[CreateAssetMenu]
[Serializable]
public class TrackBlueprint : ScriptableObject
{
    //--------------
    // Regions
    //--------------
    public List<SectionBlueprint> startSections = new List<SectionBlueprint>();
    public List<SectionBlueprint> sections = new List<SectionBlueprint>();
    public List<SectionBlueprint> finishSections = new List<SectionBlueprint>();
}

[Serializable]
public class TrackBlueprintInstance
{
    //--------------
    // Enums
    //--------------
    public enum SectionGenerationOptions
    {
        Normal = 0,
        /// <summary>
        /// Skips only the start sections; the middle and finish sections are still generated.
        /// </summary>
        NoStartLine = 1,
    };

    //--------------
    // Private
    //--------------
    [SerializeField]
    private TrackBlueprint _blueprint;
    /// <summary>
    /// Generated instances live in this pool, and SectionBlueprintInstances exposes its active
    /// list.
    /// </summary>
    private Pool<SectionBlueprintInstance> _sectionBlueprintInstancePool;

    //--------------
    // Public
    //--------------
    public float minDistance = 1000;

    /// <summary>
    /// Replaced by a seeded Random at the start of every GenerateSections call.
    /// </summary>
    private Random _random = new Random();

    public TrackBlueprintInstance()
    {
        _sectionBlueprintInstancePool = new Pool<SectionBlueprintInstance>(true);
        // Each returned instance is reset with its Clear before reuse.
        _sectionBlueprintInstancePool.ClearFunc = instance => instance.Clear();
    }

    #region Getters/Setters

    //--------------
    // Getters / Setters
    //--------------

    public TrackBlueprint Blueprint
    {
        get
        {
            return _blueprint;
        }
        set
        {
            SetBlueprint(value);
        }
    }
    public List<SectionBlueprintInstance> SectionBlueprintInstances { get { return _sectionBlueprintInstancePool.Active; } }
    public Random Random { get { return _random; } }

    #endregion Getters/Setters

    #region Methods

    //--------------
    // Methods
    //--------------
    public void Clear()
    {
        _blueprint = null;

        _sectionBlueprintInstancePool.Clear();
    }

    /// <summary>
    /// Only swaps the reference; sections already generated stay until the next Clear or
    /// GenerateSections.
    /// </summary>
    public void SetBlueprint(TrackBlueprint blueprint)
    {
        if (_blueprint != blueprint)
        {
            _blueprint = blueprint;
        }
    }

    // Takes a section blueprint
    private SectionBlueprintInstance TakeSectionBlueprintInstance()
    {
        SectionBlueprintInstance instance = _sectionBlueprintInstancePool.Take();
        return instance;
    }

    // Generate the sections for a track
    public void GenerateSections(World world, int seed, SectionGenerationOptions options = SectionGenerationOptions.Normal)
    {
        if (_blueprint == null)
        {
            Debug.LogError("TrackBlueprintInstance.GenerateSections() - No blueprint!");
            return;
        }

        // Releases the previous run's instances, so each run starts from an empty active list.
        _sectionBlueprintInstancePool.Clear();

        _random = new Random(seed);

        var remainingDistance = minDistance;

        // Generate start sections
        if (options != SectionGenerationOptions.NoStartLine)
        {
            // Start sections do not reduce remainingDistance; only middle sections count towards
            // minDistance.
            for (int i = 0; i < _blueprint.startSections.Count; ++i)
            {
                SectionBlueprintInstance instance = TakeSectionBlueprintInstance();
                instance.Init(world, _blueprint.startSections[i]);
                var sectionSeed = _random.Next();
                instance.SetRandomSeed(sectionSeed);
            }
        }

        // Work out distance already added by finish sections
        float finishSectionDistance = 0;

        // Finish lengths are read from the blueprints up front, so the middle loop can stop early
        // enough to leave room for them.
        for (int i = 0; i < _blueprint.finishSections.Count; i++)
        {
            finishSectionDistance += _blueprint.finishSections[i].distance;
        }

        // Generate sections to reach minimum distance
        if (_blueprint.sections.Count > 0) {
            // With minDistance 1000, finish sections totalling 200 and middle sections 300 long,
            // remaining goes 1000, 700, 400, 100, so three are added.
            while (remainingDistance > finishSectionDistance)
            {
                int index = _random.Next(_blueprint.sections.Count);
                SectionBlueprintInstance instance = TakeSectionBlueprintInstance();
                instance.Init(world, _blueprint.sections[index]);
                var sectionSeed = _random.Next();
                instance.SetRandomSeed(sectionSeed);
                // The length subtracted is the chosen blueprint's distance, read after Init.
                remainingDistance -= instance.Blueprint.distance;
            }
        }

        // Generate finish sections
        for (int i = 0; i < _blueprint.finishSections.Count; ++i)
        {
            SectionBlueprintInstance instance = TakeSectionBlueprintInstance();
            instance.Init(world, _blueprint.finishSections[i]);
            var sectionSeed = _random.Next();
            instance.SetRandomSeed(sectionSeed);
        }
    }

    #endregion Methods

}
