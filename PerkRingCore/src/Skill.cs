/*
 * Skill entry in the reference tables, together with its type and mastery enums. Load fills text
 * and images from hrefs relative to the skills table. It also links the skill to its hero class,
 * its basic skill and its per-class prerequisites through RefTableDB. GetMaxMastery derives the
 * highest mastery from the skill type and IsRacial.
 */
using System.Drawing;
using System.Xml.XPath;

namespace PerkRingCore
{
    public enum SkillType
    {
        SKILLTYPE_SKILL = 0,
        SKILLTYPE_STANDART_PERK = 1,
        SKILLTYPE_SPECIAL_PERK = 2,
        SKILLTYPE_CLASS_PERK = 3,
        SKILLTYPE_UINQUE_PERK = 4
    }

    public enum Mastery
    {
        MASTERY_NONE = 0,
        MASTERY_BASIC = 1,
        MASTERY_ADVANCED = 2,
        MASTERY_EXPERT = 3,
        MASTERY_EXTRA_EXPERT = 4
    }

    public class Skill : IRefTableObject
    {
        public string TextID { get; set; }
        public int NumericID { get; set; }

        public string[] Name { get; set; }
        public string[] Description { get; set; }
        public Image[] Texture { get; set; }

        public SkillType SkillType { get; set; }
        public HeroClass HeroClass { get; set; }
        public Skill BasicSkill { get; set; }
        public Dictionary<HeroClass, Skill[]> SkillPrerequisites { get; set; }

        internal Skill() { }

        void IRefTableObject.Load(in FillData fillData)
        {
            var element = fillData.Element;
            var (rtdb, db, relativeTo) = (fillData.RefTableDB, fillData.DB, fillData.RelativeTo);

            // An Item without an href keeps its slot as "" (or null for Texture), so positions in
            // Name, Description and Texture stay aligned with the XML Items. Unreadable text refs
            // become the placeholder string from GetTextResource.
            Name = element.XPathSelectElements("NameFileRef/Item")
                .Select(x =>
                {
                    var path = x.Attribute("href")?.Value;
                    return path == null ? "" : db.GetTextResource(path, relativeTo);
                })
                .ToArray();
            Description = element.XPathSelectElements("DescriptionFileRef/Item")
                .Select(x =>
                {
                    var path = x.Attribute("href")?.Value;
                    return path == null ? "" : db.GetTextResource(path, relativeTo);
                })
                .ToArray();
            Texture = element.XPathSelectElements("Texture/Item")
                .Select(x =>
                {
                    var path = x.Attribute("href")?.Value;
                    return path == null ? null : db.GetImageResource(path, relativeTo);
                })
                .ToArray();

            // Enum.Parse needs the element text to match a SkillType name exactly or to be a
            // number. Each ID lookup below throws KeyNotFoundException for an unknown ID.
            SkillType         = (SkillType)Enum.Parse(typeof(SkillType), element.Element("SkillType").Value);
            HeroClass         = rtdb.GetEntry<HeroClass>(element.Element("HeroClass").Value);
            BasicSkill        = rtdb.GetEntry<Skill>(element.Element("BasicSkillID").Value);
            // Keyed by hero class, each value lists the skills from that class's dependenciesIDs.
            // A class listed twice throws ArgumentException.
            SkillPrerequisites =
                    element.XPathSelectElements("SkillPrerequisites/Item")
                    .ToDictionary(x => rtdb.GetEntry<HeroClass>(x.Element("Class").Value),
                                  x => x.XPathSelectElements("dependenciesIDs/Item")
                                        .Select(y => rtdb.GetEntry<Skill>(y.Value)).ToArray());
        }

        /// <summary>
        /// The hero class with NumericID 0, the first Item of its table, counts as non-racial.
        /// </summary>
        public bool IsRacial => HeroClass.NumericID != 0;
        public Mastery GetMaxMastery()
        {
            // A plain skill reaches EXPERT, or EXTRA_EXPERT when racial. Every perk type stops at
            // BASIC.
            if(SkillType == SkillType.SKILLTYPE_SKILL && !IsRacial)
                return Mastery.MASTERY_EXPERT;
            if(SkillType == SkillType.SKILLTYPE_SKILL && IsRacial)
                return Mastery.MASTERY_EXTRA_EXPERT;
            return Mastery.MASTERY_BASIC;
        }

    }
}
