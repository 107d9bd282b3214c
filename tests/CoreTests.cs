/*
 * StubGame finds the game folder four levels above the test assembly and loads it with
 * GameDBLoader; each CoreLoadingTests instance gets its own loader. The tests check what the core
 * reads from that folder: skills, classes, prerequisites and icons, archive precedence, fallbacks
 * for missing resources, skipping of extensionless data files, maximum masteries and ResourceKey's
 * path handling.
 */
using System.Drawing;
using PerkRingCore;
using Xunit;

namespace Tests;

public static class StubGame
{
    /// <summary>
    /// The stand-in game folder, stubs/game, found from the test assembly's folder
    /// (tests/bin/&lt;configuration&gt;/&lt;framework&gt;).
    /// </summary>
    public static readonly string Path = System.IO.Path.GetFullPath(
        System.IO.Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "stubs", "game"));

    public static GameDBLoader Load()
    {
        var loader = new GameDBLoader();
        loader.Load(Path);
        return loader;
    }
}

public class CoreLoadingTests
{
    private readonly GameDBLoader loader = StubGame.Load();

    private Skill Skill(string id) => loader.RefTableDB.GetEntry<Skill>(id);

    [Fact]
    public void LoadsSkillsClassesPrerequisitesAndIcons()
    {
        var luck = Skill("HERO_SKILL_LUCK");
        Assert.Equal(SkillType.SKILLTYPE_SKILL, luck.SkillType);
        Assert.Equal("Удача I", luck.Name[0]);
        Assert.Equal(4, luck.Description.Length);
        // SkillVM indexes Texture by (int)Mastery.
        Assert.Equal(5, luck.Texture.Length);

        // Ordered by NumericID so the class with ID 0 comes first and the knight sits at index 1.
        var classes = loader.RefTableDB.GetEntries<HeroClass>().OrderBy(x => x.NumericID).ToList();
        Assert.Equal(new[] { "HERO_CLASS_NONE", "HERO_CLASS_KNIGHT", "HERO_CLASS_WIZARD" }, classes.Select(x => x.TextID));
        var knight = classes[1];
        Assert.Equal("Рыцарь", knight.Name);
        Assert.Equal(12, knight.SkillProbs[Skill("HERO_SKILL_OFFENCE")]);
        // A zero probability is still stored under its skill.
        Assert.Equal(0, knight.SkillProbs[Skill("HERO_SKILL_LIGHT_MAGIC")]);

        var frenzy = Skill("HERO_SKILL_FRENZY");
        Assert.Equal(SkillType.SKILLTYPE_SPECIAL_PERK, frenzy.SkillType);
        Assert.Same(Skill("HERO_SKILL_OFFENCE"), frenzy.BasicSkill);
        Assert.Same(knight, Skill("HERO_SKILL_KNIGHT_FEAT").HeroClass);
        // Prerequisites are kept per class, in their listed order.
        Assert.Equal(new[] { Skill("HERO_SKILL_TACTICS"), Skill("HERO_SKILL_PROTECTION") }, frenzy.SkillPrerequisites[knight]);

        var icon = frenzy.Texture[1];
        Assert.Equal(new Size(16, 16), icon.Size);
        // Checks pixel data, not just size, so channels decoded in the wrong order would fail.
        Assert.Equal(Color.FromArgb(255, 255, 215, 0), ((Bitmap)icon).GetPixel(3, 5));
    }

    [Fact]
    public void NewestArchiveEntryWins()
    {
        Assert.Equal("Лидерство (мод)", Skill("HERO_SKILL_LEADERSHIP").Name[0]);
        // Only the first name is overridden, so a newer entry replaces single files, not a whole
        // skill.
        Assert.Equal("Лидерство II", Skill("HERO_SKILL_LEADERSHIP").Name[1]);
    }

    [Fact]
    public void MissingResourcesThrowOrFallBack()
    {
        var db = loader.DB;
        // Each lookup fails its own way: raw retrieval throws, text falls back to a marker string,
        // an image gives null.
        Assert.Throws<FileNotFoundException>(() => db.RetrieveResource("/Textures/Missing.xdb"));
        Assert.Equal("<invalid text ref>", db.GetTextResource("/Text/Missing.txt"));
        Assert.Null(db.GetImageResource("/Textures/Missing.xdb"));
    }

    [Fact]
    public void FileWithoutExtensionInADataFolderIsSkipped()
    {
        var game = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(game, "data"));
        File.Copy(Path.Combine(StubGame.Path, "data", "data.pak"), Path.Combine(game, "data", "data.pak"));
        // An empty file without an extension sits next to data.pak; loading must skip it and still
        // read the archive.
        File.WriteAllText(Path.Combine(game, "data", "readme"), "");

        Assert.Equal("Рыцарь", new GameDataBase(game).GetTextResource("/Text/HeroClasses/Knight.txt"));
        Directory.Delete(game, true);
    }

    [Fact]
    public void MaxMasteryAndRacialFollowSkillTypeAndClass()
    {
        Assert.Equal(Mastery.MASTERY_EXPERT, Skill("HERO_SKILL_OFFENCE").GetMaxMastery());
        Assert.False(Skill("HERO_SKILL_OFFENCE").IsRacial);
        // A basic skill caps at Expert, a racial one at Extra Expert, a perk at Basic.
        Assert.Equal(Mastery.MASTERY_EXTRA_EXPERT, Skill("HERO_SKILL_KNIGHT_FEAT").GetMaxMastery());
        Assert.True(Skill("HERO_SKILL_KNIGHT_FEAT").IsRacial);
        Assert.Equal(Mastery.MASTERY_BASIC, Skill("HERO_SKILL_VALOR").GetMaxMastery());
    }

    [Fact]
    public void ResourceKeyResolvesPaths()
    {
        var table = loader.DB.RetrieveResource("/GameMechanics/RefTables/Skills.xdb");

        var relative = new ResourceKey(@"Texts\\Luck//Name1.TXT", table);
        // Resolved against the table's folder, lowercased, with each doubled separator collapsed.
        Assert.Equal("/gamemechanics/reftables/texts/luck/name1.txt", relative.FilePath);

        var absolute = new ResourceKey("/Textures/Gold.xdb#xpointer(/Texture)", table);
        // An absolute path ignores the table; the xpointer part is split off, and XPath is the
        // text inside it.
        Assert.Equal("/textures/gold.xdb", absolute.FilePath);
        Assert.Equal("#xpointer(/Texture)", absolute.XPointer);
        Assert.Equal("/Texture", absolute.XPath);
        // Equality ignores the case of the path.
        Assert.Equal(absolute, new ResourceKey("/TEXTURES/gold.xdb#xpointer(/Texture)"));

        // A fragment not in xpointer form throws ArgumentException; an empty path throws
        // IndexOutOfRangeException.
        Assert.Throws<ArgumentException>(() => new ResourceKey("/Textures/Gold.xdb#Texture"));
        Assert.Throws<IndexOutOfRangeException>(() => new ResourceKey("", table));
    }
}
