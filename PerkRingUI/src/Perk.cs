/*
 * Holds one perk of a branch together with its prerequisites for the tree's hero class.
 */
namespace PerkRingUI;

internal class Perk
{
    public Perk(SkillBranch branch, PerkRingCore.Skill perk)
    {
        SkillBranch = branch;
        Skill = perk;
        // With no entry for the class, the default pair's Value is null, so an empty set is used
        // instead.
        SkillPrerequisites = perk.SkillPrerequisites
            .FirstOrDefault(x => x.Key == branch.SkillTree.HeroClass).Value?.ToHashSet()
            ?? new HashSet<PerkRingCore.Skill>();
    }

    public SkillBranch SkillBranch { get; }
    public PerkRingCore.Skill Skill { get; }

    public HashSet<PerkRingCore.Skill> SkillPrerequisites { get; }
}
