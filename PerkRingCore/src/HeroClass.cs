/*
 * Hero class entry in the reference tables, filled from its XML object by RefTableDB.
 */
using System.Xml.XPath;

namespace PerkRingCore
{
    public class HeroClass : IRefTableObject
    {
        public string TextID { get; set; }
        public int NumericID { get; set; }

        public string Name { get; set; }

        public Dictionary<Skill, int> SkillProbs { get; set; }

        internal HeroClass() { }

        void IRefTableObject.Load(in FillData fillData)
        {
            var element = fillData.Element;
            var (rtdb, db) = (fillData.RefTableDB, fillData.DB);

            Name = db.GetTextResource(element.Element("NameFileRef").Attribute("href").Value, fillData.RelativeTo);
            // Maps each listed skill entry to its integer probability. An unknown or repeated
            // SkillID throws, and so does a non-numeric Prob.
            SkillProbs = element.XPathSelectElements("SkillsProbs/Item")
                .ToDictionary(x => rtdb.GetEntry<Skill>(x.Element("SkillID").Value), x => Convert.ToInt32(x.Element("Prob").Value));
        }
    }
}
