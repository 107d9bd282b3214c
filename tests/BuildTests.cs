/*
 * Tests SkillTreeBuild against the knight's tree from the game data StubGame loads. xUnit creates
 * a new class instance for each test, so every test starts from its own loader and an empty build.
 * The tests cover branches and tiers, learning with prerequisites, the mastery cap, unlearning,
 * lowering a mastery, reset, a save and reload round trip and unknown IDs.
 */
using PerkRingCore;
using PerkRingUI;
using Xunit;

namespace Tests;

public class BuildTests
{
    private readonly GameDBLoader loader = StubGame.Load();
    private readonly SkillTreeBuild build;

    public BuildTests()
    {
        build = new SkillTreeBuild(new HeroClassSkillTree(loader.RefTableDB, Class("HERO_CLASS_KNIGHT")));
    }

    private Skill Skill(string id) => loader.RefTableDB.GetEntry<Skill>(id);
    private HeroClass Class(string id) => loader.RefTableDB.GetEntry<HeroClass>(id);

    /// <summary>
    /// Keeps, in the given order, only the skills the build has learned, so one array check covers
    /// both which and how many.
    /// </summary>
    private Skill[] Learned(params string[] ids) => ids.Select(Skill).Where(build.IsSkillLearned).ToArray();

    [Fact]
    public void ClassTreeHoldsItsBranchesPerksAndTiers()
    {
        var tree = build.HeroClassSkillTree;

        // Ordered by TextID so the check does not depend on dictionary order.
        Assert.Equal(new[] { "HERO_SKILL_DEFENCE", "HERO_SKILL_KNIGHT_FEAT", "HERO_SKILL_LEADERSHIP", "HERO_SKILL_LUCK", "HERO_SKILL_OFFENCE" },
            tree.SkillBranches.Keys.Select(x => x.TextID).Order());
        Assert.Same(Skill("HERO_SKILL_KNIGHT_FEAT"), tree.RacialSkillBranch.BasicSkill);
        Assert.Equal(new[] { "HERO_SKILL_CHAMPION", "HERO_SKILL_OATH", "HERO_SKILL_VALOR" },
            tree.RacialSkillBranch.Perks.Select(x => x.Skill.TextID).Order());
        // Evasion is listed for the wizard only.
        Assert.Equal(new[] { "HERO_SKILL_PROTECTION" }, tree.SkillBranches[Skill("HERO_SKILL_DEFENCE")].Perks.Select(x => x.Skill.TextID));
        Assert.Contains(Skill("HERO_SKILL_EVASION"), new HeroClassSkillTree(loader.RefTableDB, Class("HERO_CLASS_WIZARD")).Skills);

        // The ring's tier: 1 plus the prerequisites of the perk's own branch.
        var tiers = tree.SkillBranches[Skill("HERO_SKILL_OFFENCE")].Perks.ToDictionary(x => x.Skill.TextID,
            x => 1 + tree.GetAllPerkPrerequisites(x.Skill).Count(y => y.BasicSkill == x.Skill.BasicSkill));
        // Frenzy gets 3: of its prerequisites Tactics, Archery and Protection, two are in the
        // Offence branch, and Protection, from Defence, is not counted.
        Assert.Equal(new Dictionary<string, int>
        {
            ["HERO_SKILL_ARCHERY"] = 1, ["HERO_SKILL_BATTLE_FURY"] = 2, ["HERO_SKILL_TACTICS"] = 2, ["HERO_SKILL_FRENZY"] = 3
        }, tiers);
    }

    [Fact]
    public void LearningAPerkLearnsItsPrerequisitesAndRaisesTheirSkills()
    {
        build.LearnSkill(Skill("HERO_SKILL_FRENZY"));

        Assert.Equal(4, Learned("HERO_SKILL_FRENZY", "HERO_SKILL_TACTICS", "HERO_SKILL_ARCHERY", "HERO_SKILL_PROTECTION").Length);
        // Offence now holds three learned perks, Archery, Tactics and Frenzy, so it is raised to
        // Expert; Defence holds only Protection and gets Basic.
        Assert.Equal(Mastery.MASTERY_EXPERT, build.GetSkillMastery(Skill("HERO_SKILL_OFFENCE")));
        Assert.Equal(Mastery.MASTERY_BASIC, build.GetSkillMastery(Skill("HERO_SKILL_DEFENCE")));
        // 1, plus Expert counted as 3 and Basic as 1, plus four perks at Basic.
        Assert.Equal(1 + 3 + 1 + 4, build.Level);
        Assert.False(build.IsReset);
    }

    [Fact]
    public void SavedBuildLoadsBackToTheSameMasteries()
    {
        build.LearnSkill(Skill("HERO_SKILL_CHAMPION"));
        build.ChangeSkillMastery(Skill("HERO_SKILL_LUCK"), Mastery.MASTERY_ADVANCED);
        var path = Path.GetTempFileName();
        new SavedBuild(build).Serialize(path);

        var saved = SavedBuild.Deserialize(path);
        // Rebuilt the way LoadBuildFromFile does: a tree from the saved class ID, then Replay.
        var loaded = new SkillTreeBuild(new HeroClassSkillTree(loader.RefTableDB, Class(saved.HeroClass)));
        loaded.Replay(saved);
        File.Delete(path);

        Assert.Equal(build.HeroClassSkillTree.HeroClass, loaded.HeroClassSkillTree.HeroClass);
        // Every skill of the tree is compared, so a skill learned on only one side would fail.
        Assert.All(build.HeroClassSkillTree.Skills, x => Assert.Equal(build.GetSkillMastery(x), loaded.GetSkillMastery(x)));
        // Luck at Advanced gives the 2; the rest comes from Champion, its prerequisites and the
        // basic skills they raised.
        Assert.Equal(1 + 2 + 1 + 1 + 1 + 3, loaded.Level);
    }

    [Fact]
    public void PerkPastTheSkillsMaxMasteryIsRefused()
    {
        build.LearnSkill(Skill("HERO_SKILL_FRENZY"));
        // Frenzy already put three perks on Offence, whose maximum is Expert; Battle Fury would
        // make four, so LearnSkill returns without learning anything.
        build.LearnSkill(Skill("HERO_SKILL_BATTLE_FURY"));

        Assert.False(build.IsSkillLearned(Skill("HERO_SKILL_BATTLE_FURY")));
        Assert.Equal(Mastery.MASTERY_EXPERT, build.GetSkillMastery(Skill("HERO_SKILL_OFFENCE")));
    }

    [Fact]
    public void UnlearningAPerkUnlearnsItsDependants()
    {
        build.LearnSkill(Skill("HERO_SKILL_FRENZY"));
        // Removes Archery with its dependants Tactics and Frenzy; Protection stays, and Offence
        // keeps Expert since unlearning lowers no mastery.
        build.UnlearnSkill(Skill("HERO_SKILL_ARCHERY"));

        Assert.Equal(new[] { Skill("HERO_SKILL_PROTECTION") }, Learned("HERO_SKILL_FRENZY", "HERO_SKILL_TACTICS", "HERO_SKILL_ARCHERY", "HERO_SKILL_PROTECTION"));
        Assert.Equal(Mastery.MASTERY_EXPERT, build.GetSkillMastery(Skill("HERO_SKILL_OFFENCE")));
    }

    [Fact]
    public void LoweringAMasteryBelowItsPerksUnlearnsThem()
    {
        build.LearnSkill(Skill("HERO_SKILL_ARCHERY"));
        build.ChangeSkillMastery(Skill("HERO_SKILL_OFFENCE"), Mastery.MASTERY_EXPERT);
        // With one Offence perk, Basic (1) is not below 1, so Archery stays.
        build.ChangeSkillMastery(Skill("HERO_SKILL_OFFENCE"), Mastery.MASTERY_BASIC);
        Assert.True(build.IsSkillLearned(Skill("HERO_SKILL_ARCHERY")));

        build.LearnSkill(Skill("HERO_SKILL_FRENZY"));
        // Three Offence perks and Advanced (2): every dependant of Offence is unlearned, while
        // Offence itself keeps the new mastery.
        build.ChangeSkillMastery(Skill("HERO_SKILL_OFFENCE"), Mastery.MASTERY_ADVANCED);

        Assert.Equal(new[] { Skill("HERO_SKILL_PROTECTION") }, Learned("HERO_SKILL_FRENZY", "HERO_SKILL_TACTICS", "HERO_SKILL_ARCHERY", "HERO_SKILL_PROTECTION"));
        Assert.Equal(Mastery.MASTERY_ADVANCED, build.GetSkillMastery(Skill("HERO_SKILL_OFFENCE")));
    }

    [Fact]
    public void ResetUnlearnsEverything()
    {
        build.LearnSkill(Skill("HERO_SKILL_CHAMPION"));
        build.Reset();

        Assert.True(build.IsReset);
        // Reset clears every mastery, leaving the base level of 1.
        Assert.Equal(1, build.Level);
        Assert.False(build.IsSkillLearned(Skill("HERO_SKILL_ARCHERY")));
    }

    [Fact]
    public void SavedBuildNamingAnUnknownClassOrSkillThrows()
    {
        var saved = new SavedBuild { HeroClass = "HERO_CLASS_UNKNOWN", SkillList = new() { new("HERO_SKILL_UNKNOWN", Mastery.MASTERY_BASIC) } };

        Assert.Throws<KeyNotFoundException>(() => Class(saved.HeroClass));
        // Replay throws at its first entry, whose skill ID is unknown.
        Assert.Throws<KeyNotFoundException>(() => build.Replay(saved));
    }
}
