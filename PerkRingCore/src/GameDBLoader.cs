/*
 * Loads game data from a game directory. Load opens the data packs, reads /types.xml, and builds
 * RefTableDB from it and the two table templates. Both properties are null until Load runs.
 */
namespace PerkRingCore
{
    public class GameDBLoader
    {
        public RefTableDB RefTableDB { get; private set; }
        public GameDataBase DB { get; private set; }

        public GameDBLoader() { }

        public void Load(string gamePath)
        {
            DB = new GameDataBase(gamePath);

            var typesRes = DB.RetrieveResource<XDBResource>("/types.xml");

            RefTableDB = new RefTableDB(DB, typesRes, tableTemplates);
        }

        /// <summary>
        /// Template order does not matter: RefTableDB creates every entry of all tables before
        /// filling any, so cross-references between tables resolve.
        /// </summary>
        private static readonly List<RefTableTemplate> tableTemplates = new()
        {
            new RefTableTemplate
            {
                Type            = typeof(Skill),
                Constructor     = () => new Skill(),
                RootElementName = "Table_HeroSkill_SkillID"
            },
            new RefTableTemplate
            {
                Type            = typeof(HeroClass),
                Constructor     = () => new HeroClass(),
                RootElementName = "Table_HeroClassDesc_HeroClass"
            }
        };
    }
}
