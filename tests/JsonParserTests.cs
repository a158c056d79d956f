/*
 * Checks ParseManifest on a full manifest, on a tool that has only a name and on an empty object.
 * It also covers JSON that is not an object and text that is not JSON.
 */
using System;
using Xunit;

namespace NorteZo.Tests
{
    public class JsonParserTests
    {
        [Fact]
        public void ReadsEveryFieldAndMissingOnesAsEmpty()
        {
            // Alpha sets all five short fields and Beta only "n". The non-ASCII category checks
            // that "ü" and "&" survive parsing.
            Manifest m = JsonParser.ParseManifest(
                "{\"manifest_version\":\"3\",\"domain\":\"https://d.test\",\"generated\":\"2026-12-01\",\"tools\":["
                + "{\"n\":\"Alpha\",\"s\":\"alpha\",\"c\":\"Büro & Office\",\"v\":\"1.2\",\"d\":\"https://d.test/a/\"},"
                + "{\"n\":\"Beta\"}]}");

            Assert.Equal("3", m.ManifestVersion);
            Assert.Equal("https://d.test", m.Domain);
            Assert.Equal("2026-12-01", m.Generated);
            Assert.Equal(2, m.Tools.Count);
            ToolItem a = m.Tools[0];
            Assert.Equal(new[] { "Alpha", "alpha", "Büro & Office", "1.2", "https://d.test/a/" },
                new[] { a.Name, a.Slug, a.Category, a.Version, a.PageUrl });
            ToolItem b = m.Tools[1];
            Assert.Equal(new[] { "Beta", "", "", "", "" }, new[] { b.Name, b.Slug, b.Category, b.Version, b.PageUrl });

            // "{}" gives a manifest with empty strings and an empty tool list, not null.
            Manifest empty = JsonParser.ParseManifest("{}");
            Assert.Equal(new[] { "", "", "" }, new[] { empty.ManifestVersion, empty.Domain, empty.Generated });
            Assert.Empty(empty.Tools);
        }

        [Fact]
        public void NonObjectGivesNullAndBrokenTextThrows()
        {
            // Arrays and strings are valid JSON, but the cast to a dictionary fails, so the result
            // is null.
            Assert.Null(JsonParser.ParseManifest("[1, 2]"));
            Assert.Null(JsonParser.ParseManifest("\"text\""));
            // ThrowsAny is used because the serializer's exception type is not pinned down.
            Assert.ThrowsAny<Exception>(() => JsonParser.ParseManifest("{\"tools\":["));
            Assert.ThrowsAny<Exception>(() => JsonParser.ParseManifest("<html>"));
        }
    }
}
