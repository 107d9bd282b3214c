using PerkRingCore;

namespace PerkRingUI;

internal class SkillBranch
{
    

    public SkillBranch(HeroClassSkillTree tree, Skill skill)
    {
        SkillTree   = tree;
        BasicSkill    = skill;
        // 0 when the class lists no probability for this skill.
        Prob        = tree.HeroClass.SkillProbs.TryGetValue(skill, out int prob) ? prob : 0;
        IsRacialSkill = skill.IsRacial;
        // The `is` pattern binds tighter than &&, so the four types are tested first. Special perks
        // count only when they list prerequisites for this class.
        Perks       = tree.RefTableDB.GetEntries<Skill>()
            .Where(x =>
                x.SkillType is SkillType.SKILLTYPE_STANDART_PERK or SkillType.SKILLTYPE_SPECIAL_PERK or SkillType.SKILLTYPE_CLASS_PERK or SkillType.SKILLTYPE_UINQUE_PERK &&
                x.BasicSkill == skill &&
                (x.SkillType != SkillType.SKILLTYPE_SPECIAL_PERK || x.SkillPrerequisites.ContainsKey(tree.HeroClass))).Select(x => new Perk(this, x)).ToHashSet();
    }

    public HeroClassSkillTree SkillTree { get; }
    public Skill BasicSkill { get; }
    public bool IsRacialSkill { get; }

    public int Prob { get; }

    public HashSet<Perk> Perks { get; }
    
}
