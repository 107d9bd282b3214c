using PerkRingCore;

namespace PerkRingUI;

/// <summary>
/// One hero's build over a class's skill tree: a mastery per learned skill, where a perk is
/// learned at Basic.
/// </summary>
internal class SkillTreeBuild
{
    private readonly Dictionary<Skill, Mastery> masteries = new();

    public SkillTreeBuild(HeroClassSkillTree heroClassSkillTree)
    {
        HeroClassSkillTree = heroClassSkillTree;
    }

    public HeroClassSkillTree HeroClassSkillTree { get; }

    public bool IsReset => masteries.Values.All(x => x == Mastery.MASTERY_NONE);

    /// <summary>
    /// 1 plus every mastery step and every perk, since a learned perk is held at Basic.
    /// </summary>
    public int Level => 1 + masteries.Values.Sum(x => (int)x);

    public Mastery GetSkillMastery(Skill skill) => masteries.TryGetValue(skill, out var mastery) ? mastery : Mastery.MASTERY_NONE;

    public bool IsSkillLearned(Skill skill) => GetSkillMastery(skill) > Mastery.MASTERY_NONE;

    /// <summary>
    /// A mastery below the number of the branch's learned perks unlearns everything that depends
    /// on the skill.
    /// </summary>
    public void ChangeSkillMastery(Skill skill, Mastery mastery)
    {
        masteries[skill] = mastery;
        if ((int)mastery < LearnedPerksPerBranchAfterAdding(Enumerable.Empty<Skill>())[skill])
            Unlearn(HeroClassSkillTree.GetAllDependants(skill));
    }

    /// <summary>
    /// Learns the perk with all its prerequisites and raises each basic skill to the number of its
    /// branch's learned perks; nothing is learned when that number passes a skill's maximum.
    /// </summary>
    public void LearnSkill(Skill perk)
    {
        var skills = HeroClassSkillTree.GetAllPerkPrerequisites(perk).Append(perk).ToList();
        var learnedPerksPerBranch = LearnedPerksPerBranchAfterAdding(skills);
        if (learnedPerksPerBranch.Any(x => x.Value > (int)x.Key.GetMaxMastery()))
            return;

        // A prerequisite that is a basic skill is raised to Basic, like the perks.
        foreach (var skill in skills)
            RaiseSkillMastery(skill, Mastery.MASTERY_BASIC);
        foreach (var (basicSkill, count) in learnedPerksPerBranch)
            RaiseSkillMastery(basicSkill, (Mastery)count);
    }

    public void UnlearnSkill(Skill perk) => Unlearn(HeroClassSkillTree.GetAllDependants(perk).Append(perk));

    /// <summary>
    /// Keyed by each branch's basic skill: its learned perks together with the given skills.
    /// </summary>
    public Dictionary<Skill, int> LearnedPerksPerBranchAfterAdding(IEnumerable<Skill> skills)
    {
        var added = skills.ToHashSet();
        return HeroClassSkillTree.SkillBranches.ToDictionary(x => x.Key,
            x => x.Value.Perks.Count(y => added.Contains(y.Skill) || IsSkillLearned(y.Skill)));
    }

    public void Reset() => masteries.Clear();

    /// <summary>
    /// Replays a saved build on this one: skills by their mastery, perks with their prerequisites.
    /// An unknown skill throws KeyNotFoundException.
    /// </summary>
    public void Replay(SavedBuild savedBuild)
    {
        foreach (var item in savedBuild.SkillList)
        {
            var skill = HeroClassSkillTree.RefTableDB.GetEntry<Skill>(item.Skill);
            if (skill.SkillType == SkillType.SKILLTYPE_SKILL)
                ChangeSkillMastery(skill, item.Mastery);
            else
                LearnSkill(skill);
        }
    }

    private void RaiseSkillMastery(Skill skill, Mastery mastery)
    {
        if (GetSkillMastery(skill) < mastery)
            masteries[skill] = mastery;
    }

    private void Unlearn(IEnumerable<Skill> skills)
    {
        foreach (var skill in skills)
            masteries.Remove(skill);
    }
}
