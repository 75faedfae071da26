using System.IO;
using System.Runtime.InteropServices;
using TeltaTro.MelsaNex.Controls.Layout;
using Xunit;
using AliasDictionary = TeltaTro.MelsaNex.Controls.Layout.SmartTextEvaluator.AliasDictionary;

namespace landetia.Tests
{
    public class SmartTextEvaluatorTests
    {
        [Fact]
        public void BuiltInAliasesAreFoundInAnyCase()
        {
            var aliases = new AliasDictionary();

            Assert.Equal("FormatDate$(CurDate())", aliases["dATE"]);
            Assert.Equal("LayoutInfo(CurContext(1),11)", aliases["PAGES"]);
            Assert.Equal(string.Empty, aliases.Description("NoSuchAlias"));
        }

        [Fact]
        public void UserAliasFileIsSavedAndLoadedBack()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            try
            {
                var aliases = new AliasDictionary();
                aliases.Add("Project", "\"Atlas\"", "Project name.");
                aliases.Set("Author", "\"A. Surveyor\"");
                aliases.Save(path);

                var loaded = new AliasDictionary(path);

                Assert.Equal(aliases.Count, loaded.Count);
                Assert.Equal("\"Atlas\"", loaded["project"]);
                Assert.Equal("Project name.", loaded.Description("PROJECT"));
                Assert.Equal("\"A. Surveyor\"", loaded["Author"]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void MalformedAliasFileIsRefused()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            try
            {
                File.WriteAllText(path, "<MI_SmartText_Aliases><Alias name=\"Date\">");

                Assert.Throws<System.InvalidOperationException>(() => new AliasDictionary(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Theory]
        [InlineData("Printed $mb{CurDate()}", true)]
        [InlineData("Page ${Page} of ${Pages}", true)]
        [InlineData(@"Literal \$mb{CurDate()}", false)]
        [InlineData(@"Literal \${Page}", false)]
        [InlineData("No expression here", false)]
        public void ContainsExpressionFindsUnescapedExpressionsAndAliases(string text, bool expected)
        {
            Assert.Equal(expected, SmartTextEvaluator.Instance.ContainsExpression(text));
        }

        [Fact]
        public void SmartTextExceptionMessageCarriesTheExternalErrorCode()
        {
            var exception = new SmartTextEvaluator.SmartTextException("Year(x)", new ExternalException("Variable or Field x not defined.", 301));

            Assert.Contains("Year(x)", exception.Message);
            Assert.Contains("301", exception.Message);
            Assert.Contains("Variable or Field x not defined.", exception.Message);
            Assert.Contains("301", exception.AbbreviatedMessage);

            var plain = new SmartTextEvaluator.SmartTextException("Year(x)", new System.InvalidOperationException("bad"));

            Assert.DoesNotContain("bad", plain.Message);
            Assert.Equal(string.Empty, plain.AbbreviatedMessage);
        }
    }
}
