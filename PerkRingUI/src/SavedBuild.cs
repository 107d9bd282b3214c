/*
 * Saves and loads a build as XML, recording the class TextID and the TextID of each skill whose
 * mastery is above zero.
 */
using System.IO;
using System.Xml.Serialization;
using PerkRingCore;

namespace PerkRingUI;

[XmlRoot("Build")]
[Serializable]
public class SavedBuild
{
    public string HeroClass { get; set; }
    [XmlArrayItem("Item")]
    public List<SkillItem> SkillList { get; set; }
    /// <summary>
    /// XmlSerializer needs a public parameterless constructor to create instances when reading.
    /// </summary>
    public SavedBuild()
    {
    }

    internal SavedBuild(SkillTreeBuild skillTreeBuild)
    {
        HeroClass = skillTreeBuild.HeroClassSkillTree.HeroClass.TextID;
        // Skills at zero mastery are left out, so a saved list names only learned skills.
        SkillList = skillTreeBuild.HeroClassSkillTree.Skills
            .Where(x => skillTreeBuild.GetSkillMastery(x) > 0)
            .Select(x => new SkillItem(x.TextID, skillTreeBuild.GetSkillMastery(x))).ToList();
    }

    public void Serialize(string filePath)
    {
        var      serializer = new XmlSerializer(typeof(SavedBuild));
        // FileMode.Create replaces any existing file at the path.
        using var stream    = File.Open(filePath, FileMode.Create);
        serializer.Serialize(stream, this);
    }

    public static SavedBuild Deserialize(string filePath)
    {
        var      serializer = new XmlSerializer(typeof(SavedBuild));
        using var stream    = File.OpenRead(filePath);
        return (SavedBuild)serializer.Deserialize(stream);
    }


    public readonly record struct SkillItem(string Skill, Mastery Mastery);
}
