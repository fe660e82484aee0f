/*
 * Covers GUI-side rules: the Nip, Regon and Iban check-digit validators, and text casing applied
 * by CharacterCasingConverter from the shared settings. It also covers CoreSettingsHelper copying
 * Setting values into those settings, the permission tree that turns checkbox state into a list of
 * permission identifiers, and a module choosing its start option. All tests share one GuiFixture,
 * so a test that changes the casing sets it back to None before it ends.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Ellenia.Core.Gui.Converters;
using Ellenia.Core.Gui.Helpers;
using Ellenia.Core.Gui.Model.Config;
using Ellenia.Core.Gui.Verification;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Security;
using Xunit;

namespace Ellenia.Core.Gui.Tests
{
    /// <summary>
    /// Joining the "Gui" collection makes these tests run one after another and receive the same
    /// GuiFixture instance.
    /// </summary>
    [Collection("Gui")]
    public class RulesTests
    {
        private readonly GuiFixture _fx;

        public RulesTests(GuiFixture fx)
        {
            _fx = fx;
        }

        [Theory]
        [InlineData("1234563218", true)]
        [InlineData("123-456-32-18", false)]
        [InlineData("1234563219", false)]
        [InlineData("123456321", false)]
        [InlineData("12345632a8", false)]
        public void Nip_check_digit(string nip, bool valid)
        {
            Assert.Equal(valid, Nip.IsValid(nip));
        }

        [Theory]
        [InlineData("123456785", true)]
        [InlineData("123456786", false)]
        [InlineData("12345678512347", true)]
        [InlineData("12345678512348", false)]
        [InlineData("1234567851234", false)]
        public void Regon_check_digit(string regon, bool valid)
        {
            Assert.Equal(valid, Regon.IsValid(regon));
        }

        [Theory]
        [InlineData("PL61109010140000071219812874", true)]
        [InlineData("61 1090 1014 0000 0712 1981 2874", false)]
        [InlineData("DE89370400440532013000", true)]
        [InlineData("61109010140000071219812875", false)]
        [InlineData("PL6110901014000007121981287", false)]
        public void Iban_modulo_97(string iban, bool valid)
        {
            Assert.Equal(valid, Iban.IsValid(iban));
        }

        [Theory]
        [InlineData(CharacterCasing.None, "jan kowalska-nowak", "jan kowalska-nowak")]
        [InlineData(CharacterCasing.FirstUpper, "jan kowalska-nowak, ul. 3 maja", "Jan Kowalska-Nowak, Ul. 3 Maja")]
        [InlineData(CharacterCasing.AllUpper, "ul. łąkowa", "UL. ŁĄKOWA")]
        [InlineData(CharacterCasing.AllUpper, null, null)]
        public void CharacterCasing_follows_setting(CharacterCasing casing, string text, string expected)
        {
            // The fixture's settings are shared by the whole collection, so casing is reset to
            // None after the assertion.
            _fx.Settings.CharacterCasing = casing;
            Assert.Equal(expected, CharacterCasingConverter.ApplyCharacterCasing(text));
            _fx.Settings.CharacterCasing = CharacterCasing.None;
        }

        [Fact]
        public void Settings_helper_refreshes_core_settings_property_of_the_setting()
        {
            var helper = new CoreSettingsHelper();
            // Per the assertion, value "2" becomes CharacterCasing.AllUpper. The list setting's
            // "1" stays 1 and also picks index 1 of "COM1;COM2", giving "COM2". The flag's "1"
            // becomes true.
            helper.Refresh(new Setting(CoreSettings.CoreIdentifiers.CharacterCasing, "2"));
            helper.Refresh(new Setting(CoreSettings.CoreIdentifiers.BarCodeCOM, "1") { Type = (int)SettingType.List, Parameters = "COM1;COM2" });
            helper.Refresh(new Setting(CoreSettings.CoreIdentifiers.QuestionBeforeExit, "1"));

            Assert.Equal(new object[] { CharacterCasing.AllUpper, 1, "COM2", true },
                new object[] { _fx.Settings.CharacterCasing, _fx.Settings.BarCodeCOM, _fx.Settings.BarCodeCOMName, _fx.Settings.QuestionBeforeExit });
            _fx.Settings.CharacterCasing = CharacterCasing.None;
        }

        [Fact]
        public void Permission_tree_checks_parents_and_children_into_permission_string()
        {
            var roots = new List<Permission>
            {
                new Permission("100", "Klienci", new List<Permission> { new Permission("110", "Dodawanie"), new Permission("120", "Usuwanie") }),
                new Permission("500", "Konfiguracja", new List<Permission> { new Permission("520", "Użytkownicy", null, true) })
            };
            // The string ";100;110;" starts with 100 and 110 checked. In the last assertion,
            // passing true as the third argument leaves the child built with the extra true flag
            // not checkable.
            var tree = new PermissionTreeModel(roots, ";100;110;", false);
            string Permissions() => string.Join(";", tree.GetEnabledPermissionIdentifiers());
            var changed = new List<string>();
            ((INotifyPropertyChanged)tree.FirstLevel[1]).PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            Assert.Equal("100;110", Permissions());
            // Checking child 520 also checks its parent 500.
            tree.FirstLevel[1].Children[0].Checked = true;
            Assert.Equal("100;110;500;520", Permissions());
            Assert.Equal(new[] { "Checked" }, changed);
            // Unchecking a parent clears its children. Checking it again checks every child, so
            // 120 appears although it was never set alone.
            tree.FirstLevel[0].Checked = false;
            Assert.Equal("500;520", Permissions());
            tree.FirstLevel[0].Checked = true;
            Assert.Equal("100;110;120;500;520", Permissions());

            Assert.False(new PermissionTreeModel(roots, ";;", true).FirstLevel[1].Children[0].CheckEnabled);
        }

        [Fact]
        public void Module_starts_on_first_permitted_option()
        {
            // The test expects the option with identifier "999" to be skipped as not permitted, so
            // the module opens on the second option.
            var module = new Model.Module("Klienci", null, null, new List<Model.Option> { new Model.Option("Ukryta", null, "999", null), new Model.Option("Lista", null, "101", null) });

            Assert.Equal("Lista", module.CurrentOption.Name);
        }
    }
}
