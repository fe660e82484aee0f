/*
 * Unit tests for model types that need no database. They cover Number parsing, formatting,
 * stepping and search patterns for yearly, monthly and daily numbering, and License demo-period
 * arithmetic. They also cover how Expression.MultiLike turns "|" and "&" into a criteria tree,
 * Setting display text and flags, and ConfigurationMerger filling a config template from a
 * settings file. The rest cover the masking of personal data tied to the current principal, two
 * extension helpers, and the exit codes of Core.Diagnostic.exe. Temporary files are removed in
 * finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Criteria;
using Ellenia.Core.Services.Model.Customers;
using Ellenia.Core.Services.Model.Security;
using Xunit;

namespace Ellenia.Core.Services.Model.Tests
{
    public class NumberTests
    {
        /// <summary>
        /// Each row gives the short form and the following number. Only the leading counter grows
        /// by one and the date parts stay, e.g. "7/03/2024" becomes "8/03/2024".
        /// </summary>
        [Theory]
        [InlineData("12/2024", NumberingType.Yearly, "12/2024", "13/2024")]
        [InlineData("7/03/2024", NumberingType.Monthly, "7/03/2024", "8/03/2024")]
        [InlineData("5/09/03/2024", NumberingType.Daily, "5/09/03/2024", "6/09/03/2024")]
        public void ParsesValidatesFormatsAndSteps(string text, NumberingType type, string shortText, string next)
        {
            Assert.True(Number.IsValidNumber(text, type));
            // The overload without a type accepts a number in any of the three patterns.
            Assert.True(Number.IsValidNumber(text));
            var number = new Number(text, "PZ");
            Assert.Equal(shortText, number.ToShortString());
            // ToString puts the prefix and a space before the short form, and ToFullString adds
            // the suffix after one more space.
            Assert.Equal("PZ " + shortText, number.ToString());
            Assert.Equal("PZ " + shortText + " A1", number.ToFullString("A1"));
            Assert.Equal(next, number.Next().ToShortString());
            Assert.True(number.IsValidFormat);
        }

        [Fact]
        public void RejectsOtherPatternAndGivesFirstAndAllIn()
        {
            Assert.False(Number.IsValidNumber("7/03/2024", NumberingType.Yearly));
            Assert.False(Number.IsValidNumber("abc"));
            // Passing null as the type rejects even a well-formed yearly number, unlike the
            // one-argument overload.
            Assert.False(Number.IsValidNumber("1/2024", null));
            var date = new DateTime(2024, 3, 9);
            // First uses counter 1 plus only the date parts that the numbering type needs.
            Assert.Equal("1/2024", Number.First(NumberingType.Yearly, date).ToShortString());
            Assert.Equal("1/03/2024", Number.First(NumberingType.Monthly, date).ToShortString());
            Assert.Equal("1/09/03/2024", Number.First(NumberingType.Daily, date).ToShortString());
            Assert.Null(Number.First(null, date));
            // RawNumber is year/month[/day]/counter/prefix, with month "00" for yearly numbering.
            // AllIn puts the SQL LIKE wildcard "%" where the counter goes, matching every number
            // of that period, e.g. Monthly on 2024-03-09 gives "2024/03/%/PZ".
            Assert.Equal("2024/00/%/PZ", Number.AllIn(NumberingType.Yearly, date, "PZ").RawNumber);
            Assert.Equal("2024/03/%/PZ", Number.AllIn(NumberingType.Monthly, date, "PZ").RawNumber);
            Assert.Equal("2024/03/09/%/PZ", Number.AllIn(NumberingType.Daily, date, "PZ").RawNumber);
            // The counter is padded to seven digits in the raw form, "7" to "0000007", which keeps
            // text order equal to numeric order within one period.
            Assert.Equal("2024/03/0000007/PZ", new Number("7/03/2024", "PZ").RawNumber);
            Assert.Equal("2024/03/09/0000007/PZ", new Number("7/09/03/2024", "PZ").RawNumber);
            // A RawNumber set directly is read back: "0000007" becomes counter 7, so Next gives 8.
            Assert.Equal("8/09/03/2024", new Number { RawNumber = "2024/03/09/0000007/PZ" }.Next().ToShortString());
        }

        [Fact]
        public void ParseBuildsSearchPatterns()
        {
            Number alternate;
            // "PZ 1/2015" gives the exact yearly raw number. The out argument gets a second
            // reading of the same text as month 01 of 2015 with any counter.
            Assert.Equal("2015/00/0000001/PZ", Number.Parse("PZ 1/2015", out alternate).RawNumber);
            Assert.Equal("2015/01/%/PZ", alternate.RawNumber);
            // Without a year or prefix, both become "%", so "3/01" searches counter 3 of month 01
            // in any year.
            Assert.Equal("%/01/0000003/%", Number.Parse("3/01").RawNumber);
            Assert.Equal("", Number.Parse(" ").ToShortString());
        }
    }

    public class LicenseTests
    {
        [Fact]
        public void LeftDaysDemoAndExpiry()
        {
            // A fixed date keeps the day arithmetic independent of the clock.
            var today = new DateTime(2026, 6, 1);
            // A License without a Name counts as demo. LeftDays counts the days to UpdatesTo, here
            // 10. The database is 149 days old, which is not yet expired, while 151 days old is.
            var demo = new License { UpdatesTo = today.AddDays(10), DatabaseCreated = today.AddDays(-149) };
            Assert.True(demo.IsDemo);
            Assert.Equal(10, demo.LeftDays(today));
            Assert.False(demo.DemoExpired(today));
            demo.DatabaseCreated = today.AddDays(-151);
            Assert.True(demo.DemoExpired(today));
            // Once UpdatesTo has passed, LeftDays is 0 and the demo counts as expired even with a
            // database created today.
            demo.UpdatesTo = today.AddDays(-1);
            demo.DatabaseCreated = today;
            Assert.Equal(0, demo.LeftDays(today));
            Assert.True(demo.DemoExpired(today));

            var licensed = new License { Name = "Lombard", DatabaseCreated = today.AddYears(-5) };
            Assert.False(licensed.IsDemo);
            // A named license reports -1 left days and never expires as a demo.
            Assert.Equal(-1, licensed.LeftDays(today));
            Assert.False(licensed.DemoExpired(today));
        }
    }

    public class CriteriaTests
    {
        [Fact]
        public void MultiLikeBuildsTreeAndOrderSql()
        {
            // "a|b&c" becomes And(Like c, Or(Like b, Like a)): the operands come out in reverse
            // order. Each term is wrapped in "%" for a contains match, and a single term gives a
            // bare Like.
            var result = Expression.MultiLike("Name", "a|b&c");
            var and = Assert.IsType<And>(result);
            Assert.Equal("%c%", ((Like)and.Lhs).Value);
            var or = Assert.IsType<Or>(and.Rhs);
            Assert.Equal("%b%", ((Like)or.Lhs).Value);
            Assert.Equal("%a%", ((Like)or.Rhs).Value);
            Assert.Equal("Name", ((Like)or.Rhs).PropertyName);
            Assert.Equal("%x%", ((Like)Expression.MultiLike("Name", "x")).Value);

            Assert.Equal("Name ASC", Order.Asc("Name").SQL);
            Assert.Equal("Date DESC", Order.Desc("Date").SQL);
        }
    }

    public class SettingTests
    {
        [Fact]
        public void ToStringBoolValueAndItems()
        {
            // For a List setting, Value "1" is a zero-based index into the semicolon-separated
            // Parameters, so it shows the second entry. A setting without Parameters has null
            // Items.
            var list = new Setting(304, "1") { Type = (int)SettingType.List, Parameters = "Thermal;Posnet;Elzab" };
            Assert.Equal("Posnet", list.ToString());
            Assert.Equal(3, list.Items.Count);
            Assert.Null(new Setting(1, "x").Items);

            // Number settings show -1 and -2 as fixed short texts, and other values with the Unit
            // after a space.
            Assert.Equal("zw", new Setting(1, "-1") { Type = (int)SettingType.Number }.ToString());
            Assert.Equal("nd", new Setting(1, "-2") { Type = (int)SettingType.Number }.ToString());
            Assert.Equal("30 dni", new Setting(1, "30") { Type = (int)SettingType.Number, Unit = "dni" }.ToString());

            // BoolValue reads and writes the Value as "0" or "1".
            var flag = new Setting(201, "0");
            Assert.False(flag.BoolValue);
            flag.BoolValue = true;
            Assert.Equal("1", flag.Value);
            Assert.True(flag.BoolValue);
        }
    }

    public class ConfigurationMergerTests
    {
        [Fact]
        public void FillsProgramTemplateFromSettingsAndWritesOutput()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            try
            {
                // The settings file supplies db_server, templates_path and updates_address. The
                // template comes from the output folder and is expected to map these to
                // appSettings keys and a connection string.
                File.WriteAllText(Path.Combine(dir, "Settings.config"), "<settings><db_server>127.0.0.1</db_server><templates_path>/tmp/szablony/</templates_path>" +
                    "<updates_address>http://127.0.0.1/aktualizacje/</updates_address></settings>");
                var merger = new ConfigurationMerger
                {
                    ParameterFilePath = Path.Combine(dir, "Settings.config"),
                    TemplateFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Template.config"),
                    OutputFilePath = Path.Combine(dir, "out.config")
                };
                // The output file is read only after UpdateOutputConfiguration has run on the
                // merged result.
                merger.MergeConfiguration();
                merger.UpdateOutputConfiguration();
                var output = System.Xml.Linq.XElement.Load(merger.OutputFilePath);
                var appSettings = output.Element("appSettings").Elements("add").ToDictionary(x => (string)x.Attribute("key"), x => (string)x.Attribute("value"));
                Assert.Equal("/tmp/szablony/", appSettings["Folders.TemplatesUserPath"]);
                Assert.Equal("http://127.0.0.1/aktualizacje/", appSettings["Updates.Address"]);
                // The settings file has no entry for the backups path, so the merged value is an
                // empty string.
                Assert.Equal("", appSettings["Folders.BackupsPath"]);
                Assert.Contains("Server=127.0.0.1;", output.ToString());

                merger.ParameterFilePath = Path.Combine(dir, "none.config");
                // A missing parameter file raises a plain Exception whose message names the file.
                Assert.Contains("none.config", Assert.Throws<Exception>(() => merger.MergeConfiguration()).Message);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }

    public class PersonalDataTests
    {
        [Fact]
        public void AnonimizesCopyUnlessAuthorized()
        {
            // The current principal holds only the CUSTOMERS permission. Until access to customer
            // 7 is authorized, AuthorizedAccess returns a masked copy: personal fields become
            // "---", empty strings stay empty, SkipIdsVerification is set, and the original keeps
            // its data.
            var principal = new CompanyPrincipal(new CompanyIdentity(null, null), new[] { CorePermissions.CUSTOMERS });
            PrincipalHelper.SetPrincipal(principal);
            var customer = new Customer { Id = 7, Name = "Kowalski Jan", FamilyName = "Nowak", Pesel = "80010112345", Phone = "",
                SourceOfIncome = new SourceOfIncome { EmployerName = "Huta" } };
            customer.Address.City = "Kraków";
            // Copy clones without masking.
            Assert.Equal("Nowak", customer.Copy().FamilyName);

            var hidden = customer.AuthorizedAccess();
            Assert.Equal("---", hidden.Name);
            Assert.Equal("---", hidden.Address.City);
            Assert.Equal("", hidden.Phone);
            Assert.True(hidden.SkipIdsVerification);
            Assert.Equal("Kowalski Jan", customer.Name);
            Assert.Equal("Kraków", customer.Address.City);
            Assert.Equal("---", hidden.FamilyName);
            Assert.Equal("Huta", customer.SourceOfIncome.EmployerName);
            // Two fresh EmployerView instances collapse to one under Distinct, so EmployerView
            // compares by value.
            Assert.Single(new[] { new EmployerView(), new EmployerView() }.Distinct());
            // The string overload masks the value for customer 7 but returns it unchanged for id
            // 0.
            Assert.Equal("---", "80010112345".AuthorizedAccess(7));
            Assert.Equal("x", "x".AuthorizedAccess(0));

            // Authorizing id 7 adds a role for that id only, after which AuthorizedAccess returns
            // the same instance instead of a masked copy.
            principal.AuthorizePersonalDataAccess(7);
            Assert.True(principal.IsInRole(CorePermissions.CUSTOMERS_AUTORIZED_ACCESS_ID + "7"));
            Assert.False(principal.IsInRole(CorePermissions.CUSTOMERS_AUTORIZED_ACCESS_ID + "8"));
            Assert.Same(customer, customer.AuthorizedAccess());
        }
    }

    public class ExtensionsTests
    {
        [Fact]
        public void DeepCopyAndMagicTakeWhile()
        {
            var setting = new Setting(5, "x") { Name = "n" };
            // DeepCopy returns a separate instance with the same field values, and null for a null
            // source.
            var copy = setting.DeepCopy();
            Assert.NotSame(setting, copy);
            Assert.Equal(5, copy.Id);
            Assert.Equal("n", copy.Name);
            Assert.Null(((Setting)null).DeepCopy());

            // Unlike TakeWhile, the first failing element (5) is kept and only what follows is
            // dropped, giving 1, 2, 5 from 1, 2, 5, 1.
            Assert.Equal(new[] { 1, 2, 5 }, new[] { 1, 2, 5, 1 }.MagicTakeWhile(x => x < 3).ToArray());
        }
    }

    public class DiagnosticTests
    {
        private static int Run(string args)
        {
            // Under Mono the exe path is quoted and passed to the mono command. The method waits
            // for the process and returns its exit code.
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Core.Diagnostic.exe");
            // The type "Mono.Runtime" resolves only when running on Mono.
            var mono = Type.GetType("Mono.Runtime") != null;
            using (var p = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + args : args) { UseShellExecute = false }))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        [Fact]
        public void ExitCodes()
        {
            // Calling with no arguments must end with exit code 1.
            Assert.Equal(1, Run(""));
            // Mono on Linux has no Windows service manager: ServiceController.GetServices throws and Program returns 4.
            Assert.Equal(4, Run("postgresql"));
        }
    }
}
