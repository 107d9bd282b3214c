/*
 * Holds reference tables of game objects, keyed by type and text ID and built from the table files
 * that types.xml points to. Construction runs in two passes over the templates. The first pass
 * creates an empty entry for every Item of every table, and the second loads each entry's data, so
 * an entry may refer to any entry of any table. Lookups go through GetEntry and GetEntries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace PerkRingCore
{
    public class RefTableDB
    {
        public Dictionary<Type, Dictionary<string, IRefTableObject>> Tables { get; } = new();
        private readonly GameDataBase DB;
        private readonly XDBResource TypesXML;

        internal RefTableDB(GameDataBase db, XDBResource typesXML, IEnumerable<RefTableTemplate> templates)
        {
            (DB, TypesXML) = (db, typesXML);

            foreach (var template in templates)
                ExtractRefTable(template);

            foreach (var template in templates)
                FillData(template);
        }

        private void ExtractRefTable(RefTableTemplate template)
        {
            // Each template's table is created anew. Items are numbered from 0 in file order, so
            // A, B, C get NumericID 0, 1, 2. An Item with a repeated ID replaces the earlier one
            // in the table, though the count still advances.
            var rtable = Tables[template.Type] = new();
            int sourceOrderIndex = 0;

            foreach (var (textId, xml) in GetRefObjectDescr(template))
            {
                var entry = template.Constructor();
                entry.NumericID = sourceOrderIndex++;
                entry.TextID = textId;
                rtable[textId] = entry;
            }
        }

        private void FillData(RefTableTemplate template)
        {
            var refTable = GetRefTable(template);
            var rtable = Tables[template.Type];

            foreach (var (textId, xml) in GetRefObjectDescr(template))
            {
                var entry = rtable[textId];
                // Each entry gets its obj child and the table resource as RelativeTo, so relative
                // hrefs resolve against the table file's directory. A missing obj throws.
                var fillData = new FillData(xml.Element("obj") ?? throw new XPathException(), this, DB, refTable);
                entry.Load(in fillData);
            }
        }

        private XDBResource GetRefTable(RefTableTemplate template)
        {
            // #xpointer(/Table_HeroSkill_SkillID)
            var resName = TypesXML.Element.Descendants("XPointer").First(x => x.Value.Contains($@"#xpointer(/{template.RootElementName})")).Value;
            return DB.RetrieveResource<XDBResource>(resName, null); // absolute name (in types.xml)
        }

        private IEnumerable<(string TextID, XElement Definition)> GetRefObjectDescr(RefTableTemplate template)
        {
            // The XPath is absolute, so it is evaluated from the document root even though Element
            // is the node the xpointer chose. Items without an ID get "?".
            return GetRefTable(template).Element.XPathSelectElements($"/{template.RootElementName}/objects/Item")
                .Select(x => (x.Element("ID")?.Value ?? "?", x));
        }

        public T GetEntry<T>(string textID) where T : class, IRefTableObject
        {
            if(!Tables.TryGetValue(typeof(T), out var rf))
                throw new KeyNotFoundException($"Тип {typeof(T)} не найден");

            return (T)rf[textID];
        }
        public IEnumerable<T> GetEntries<T>() where T : class, IRefTableObject
        {
            if(!Tables.TryGetValue(typeof(T), out var rf))
                throw new KeyNotFoundException($"Тип {typeof(T)} не найден");

            return rf.Select(x => (T)x.Value);
        }
    }

    public interface IRefTableObject
    {
        string TextID { get; set; }
        int NumericID { get; set; }

        internal void Load(in FillData fillData);
    }

    internal readonly struct FillData
    {
        public readonly XElement Element;
        public readonly RefTableDB RefTableDB;
        public readonly GameDataBase DB;
        public readonly IResource RelativeTo;

        public FillData(XElement element, RefTableDB refTableDB, GameDataBase dB, IResource relativeTo)
        {
            Element = element;
            RefTableDB = refTableDB;
            DB = dB;
            RelativeTo = relativeTo;
        }
    }
}
