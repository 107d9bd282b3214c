/*
 * Collects, for one hero class, every basic skill with a positive class probability into a branch
 * keyed by that skill, along with the union of those skills and their branches' perks.
 * Prerequisite lookups read each skill's entry for this class, and the All variants expand the
 * direct queries recursively into one set.
 */
using PerkRingCore;

namespace PerkRingUI;

internal class HeroClassSkillTree
{
    public HeroClass HeroClass { get; }

    public HashSet<Skill> Skills { get; }

    public Dictionary<Skill, SkillBranch> SkillBranches { get; }
    public SkillBranch RacialSkillBranch { get; }

    internal RefTableDB RefTableDB { get; }

    public HeroClassSkillTree(RefTableDB rtdb, HeroClass heroClass)
    {
        // HeroClass and RefTableDB must be set before the branches are built, because each
        // SkillBranch constructor reads both through this partly built tree.
        HeroClass    = heroClass;
        RefTableDB   = rtdb;
        SkillBranches = rtdb.GetEntries<Skill>()
            .Where(x => x.SkillType is SkillType.SKILLTYPE_SKILL && HeroClass.SkillProbs.TryGetValue(x, out int prob) && prob > 0)
            .Select(x => new SkillBranch(this, x))
            .ToDictionary(x => x.BasicSkill);

        // Basic skills and all perk skills are merged into one set, so a skill that appears in
        // several places is listed once.
        Skills       = SkillBranches.Select(x => x.Key).Concat(SkillBranches.Select(x => x.Value).Aggregate(new HashSet<Skill>(), (acc, y) =>
        {
            acc.UnionWith(y.Perks.Select(z => z.Skill));
            return acc;
        })).ToHashSet();
        // Null when no branch is racial.
        RacialSkillBranch = SkillBranches.Select(x => x.Value).FirstOrDefault(x => x.IsRacialSkill);
    }

    /// <summary>
    /// Skills and class perks never report prerequisites. Other types use this class's entry,
    /// or an empty result if the class has none.
    /// </summary>
    public IEnumerable<Skill> GetDirectPrerequisites(Skill skill) => skill.SkillType switch
    {
        SkillType.SKILLTYPE_SKILL or
        SkillType.SKILLTYPE_CLASS_PERK => Enumerable.Empty<Skill>(),
        _ => skill.SkillPrerequisites.TryGetValue(HeroClass, out var result)
            ? result
            : Enumerable.Empty<Skill>()
    };

    /// <summary>
    /// Gathers direct prerequisites and then theirs, recursively, so if C needs B and B needs A, C
    /// yields {B, A}.
    /// </summary>
    public IEnumerable<Skill> GetAllPerkPrerequisites(Skill skill)
    {
        HashSet<Skill> set = new();
        var            pre = GetDirectPrerequisites(skill);
        set.UnionWith(pre);
        foreach (var prereq in pre)
        {
            set.UnionWith(GetAllPerkPrerequisites(prereq));
        }

        return set;
    }

    public IEnumerable<Skill> GetDirectDependants(Skill skill) => Skills
        .Where(x => x.BasicSkill == skill ||
            x.SkillPrerequisites.TryGetValue(HeroClass, out var result) && result.Contains(skill));
    /// <summary>
    /// Mirrors the prerequisite expansion, following dependants downward through the tree's skills.
    /// </summary>
    public IEnumerable<Skill> GetAllDependants(Skill skill)
    {
        HashSet<Skill> set = new();
        var            dependants = GetDirectDependants(skill);
        set.UnionWith(dependants);
        foreach (var dependant in dependants)
        {
            set.UnionWith(GetAllDependants(dependant));
        }

        return set;
    }
}
