/*
 * Tests JsonSerializationHelper's JSON output and the XML difference log it builds from two
 * JObjects, the XML string round trip, and CachingService's static store. In the log each object
 * and line is keyed by the property that its ChaveLog names. That key lets lines be matched
 * between the two versions whatever their positions, and it appears in the log as an attribute
 * with an underscore prefix. Doc, Line and Morada are the sample types these tests serialize.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Drarotro.Platform.CoreServices100;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.CoreServices
{
    public class Line
    {
        /// <summary>
        /// Names Id as the key that matches lines between versions. It appears in the log as the
        /// _Id attribute.
        /// </summary>
        public string ChaveLog { get; set; } = "Id";
        public int Id { get; set; }
        public decimal Valor { get; set; }
    }

    public class Doc
    {
        /// <summary>
        /// Names Codigo as the document key. It appears in the log as the _Codigo attribute.
        /// </summary>
        public string ChaveLog { get; set; } = "Codigo";
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public string Notas { get; set; }
        /// <summary>
        /// Names a property that is left out of the comparison, as the last assertion of
        /// GetDifferencesXml_AddRemoveNothingAndPropExcluirLog shows.
        /// </summary>
        public string PropExcluirLog { get; set; }
        /// <summary>
        /// Left out of default JSON output, and written only when a custom ignore list replaces the
        /// defaults.
        /// </summary>
        public string EstadoBE { get; set; } = "ignored";
        public List<Line> Linhas { get; set; } = new List<Line>();
        public Morada Morada { get; set; }
        public List<string> Etiquetas { get; set; } = new List<string>();
    }

    public class Morada
    {
        public string Rua { get; set; }
    }

    public class SerializationTests
    {
        /// <summary>
        /// Returns a new instance on every call, so each test can change its copy without affecting
        /// another test's copy.
        /// </summary>
        private static Doc NewDoc() => new Doc
        {
            Codigo = "D1",
            Nome = "Old",
            Linhas = { new Line { Id = 1, Valor = 10 }, new Line { Id = 2, Valor = 20 } }
        };

        [Fact]
        public void SerializeToJsonString_LeavesOutIgnoredProperties()
        {
            var json = JsonSerializationHelper.SerializeToJsonString(NewDoc());
            // A custom list replaces the default ignored names, so Nome disappears and EstadoBE
            // comes back.
            var custom = JsonSerializationHelper.SerializeToJsonString(NewDoc(), new[] { "Nome" });

            Assert.DoesNotContain("EstadoBE", json);
            // Type names are written into the JSON.
            Assert.Contains("\"$type\"", json);
            Assert.DoesNotContain("Nome", custom);
            Assert.Contains("EstadoBE", custom);
        }

        [Fact]
        public void GetDifferencesXml_LogsModifiedAddedAndRemovedLinesByKey()
        {
            var before = JsonSerializationHelper.SerializeToJObject(NewDoc());
            var changed = NewDoc();
            changed.Nome = "New";
            changed.Linhas[0].Valor = 11;
            changed.Linhas.RemoveAt(1);
            changed.Linhas.Add(new Line { Id = 3, Valor = 30 });

            // The current version comes first and the previous one second. The root carries
            // Fmt="XML".
            var xml = XElement.Parse(JsonSerializationHelper.GetDifferencesXml("Doc", JsonSerializationHelper.SerializeToJObject(changed), before));
            var doc = xml.Element("Doc");

            Assert.Equal("XML", (string)xml.Attribute("Fmt"));
            Assert.Equal("M", (string)doc.Attribute("Op"));
            Assert.Equal("D1", (string)doc.Attribute("_Codigo"));
            // Changed scalar properties hold the previous value in Ant and the current value in
            // Act.
            Assert.Equal("Old", (string)doc.Element("Nome").Element("Ant"));
            Assert.Equal("New", (string)doc.Element("Nome").Element("Act"));
            var lines = doc.Element("Linhas");
            // Col="1" marks the property as a collection whose items are logged one by one under
            // its name.
            Assert.Equal("1", (string)lines.Attribute("Col"));
            Assert.Contains(lines.Elements("Linhas"), l => (string)l.Attribute("_Id") == "1" && (string)l.Attribute("Op") == "M" && (string)l.Element("Valor").Element("Act") == "11");
            Assert.Contains(lines.Elements("Linhas"), l => (string)l.Attribute("_Id") == "3" && (string)l.Attribute("Op") == "A");
            Assert.Contains(lines.Elements("Linhas"), l => (string)l.Attribute("_Id") == "2" && (string)l.Attribute("Op") == "R");
        }

        [Fact]
        public void GetDifferencesXml_LogsNestedObjectsAndLinesInsertedAtTheFront()
        {
            var original = NewDoc();
            original.Morada = new Morada { Rua = "Velha" };
            original.Etiquetas.Add("a");
            var moved = NewDoc();
            moved.Morada = new Morada { Rua = "Nova" };
            moved.Etiquetas.Add("b");
            var inserted = NewDoc();
            inserted.Linhas.Insert(0, new Line { Id = 3, Valor = 30 });
            inserted.Linhas[2].Valor = 21;

            var doc = XElement.Parse(JsonSerializationHelper.GetDifferencesXml("Doc",
                JsonSerializationHelper.SerializeToJObject(moved), JsonSerializationHelper.SerializeToJObject(original))).Element("Doc");
            var lines = XElement.Parse(JsonSerializationHelper.GetDifferencesXml("Doc",
                JsonSerializationHelper.SerializeToJObject(inserted), JsonSerializationHelper.SerializeToJObject(NewDoc()))).Element("Doc").Element("Linhas");

            Assert.Equal("M", (string)doc.Attribute("Op"));
            // Rua is logged directly under the Doc element, not under a Morada element.
            Assert.Equal("Nova", (string)doc.Element("Rua").Element("Act"));
            Assert.Equal(new[] { "3 A", "2 M" }, lines.Elements("Linhas").Select(l => $"{(string)l.Attribute("_Id")} {(string)l.Attribute("Op")}"));
            Assert.Equal("21", (string)lines.Elements("Linhas").Last().Element("Valor").Element("Act"));
        }

        [Fact]
        public void GetDifferencesXml_AddRemoveNothingAndPropExcluirLog()
        {
            var doc = JsonSerializationHelper.SerializeToJObject(NewDoc());
            var excluded = NewDoc();
            excluded.PropExcluirLog = "Notas";
            var withNotes = NewDoc();
            withNotes.PropExcluirLog = "Notas";
            withNotes.Notas = "changed";

            // With no previous version the whole document is logged as added (A), and with no
            // current version as removed (R).
            Assert.Equal("A", (string)XElement.Parse(JsonSerializationHelper.GetDifferencesXml("Doc", doc, null)).Element("Doc").Attribute("Op"));
            Assert.Equal("R", (string)XElement.Parse(JsonSerializationHelper.GetDifferencesXml("Doc", null, doc)).Element("Doc").Attribute("Op"));
            // Two equal documents produce an empty string rather than an XML root with no changes.
            Assert.Equal(string.Empty, JsonSerializationHelper.GetDifferencesXml("Doc", doc, JsonSerializationHelper.SerializeToJObject(NewDoc())));
            // Only Notas differs, and PropExcluirLog names it, so no difference is logged.
            Assert.Equal(string.Empty, JsonSerializationHelper.GetDifferencesXml("Doc",
                JsonSerializationHelper.SerializeToJObject(withNotes), JsonSerializationHelper.SerializeToJObject(excluded)));
        }

        [Fact]
        public void Xml_RoundTrip()
        {
            // Extension methods on object and string convert through XML text.
            var xml = NewDoc().XmlSerializeToString();
            var back = xml.XmlDeserializeFromString<Doc>();

            Assert.Equal("Old", back.Nome);
            Assert.Equal(20, back.Linhas[1].Valor);
        }

        [Fact]
        public void CachingService_StoresOnlyWhileActive()
        {
            // CachingService is static and its Active flag is shared by every test in the process.
            CachingService.Active = false;
            CachingService.Add("p", "off", 1);
            // Adding while inactive stores nothing, so Get returns the default of int.
            Assert.Equal(0, CachingService.Get<int>("p", "off"));

            CachingService.Active = true;
            var doc = NewDoc();
            // By default the value is stored as a serialized copy, so later changes to doc do not
            // reach it. Passing false stores the reference itself.
            CachingService.Add("p", "json", doc);
            CachingService.Add("p", "ref", doc, false);
            doc.Nome = "Changed";

            Assert.Equal("Old", CachingService.Get<Doc>("p", "json").Nome);
            Assert.Same(doc, CachingService.Get<Doc>("p", "ref", false));
            // After removal Get returns null for a reference type.
            CachingService.Remove("p", "json");
            Assert.Null(CachingService.Get<Doc>("p", "json"));
        }
    }
}
