/*
 * Builds user screens from UserScreenOptions and checks three paths. Scripts must reach a screen's
 * controls by name. The designer must save placed controls into the screen and its options so that
 * they survive an XmlSerializer round trip. The toolbox must list either the built-in control
 * types or those named in a toolbox file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using LORREVEX.Framework.Controls;
using LORREVEX.Framework.Designer;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Options;
using Xunit;

namespace Lin.Tests
{
    public class UserScreenTests
    {
        /// <summary>
        /// Uses screen index 0, with the other constructor arguments null.
        /// </summary>
        private static UserScreen NewScreen(UserScreenOptions options)
        {
            return new UserScreen(null, null, "UserScreen", options, 0, null);
        }

        [Fact]
        public void UserScreen_GivesScriptsItsControlsByName()
        {
            var textBox = new LORREVEXTextBox { Name = "textBox1", Text = "abc" };
            // ToContent turns controls into the Content the screen is built from.
            var options = new UserScreenOptions { CardName = "UserScreen 1", DefaultName = "UserScreen 1", Content = UserScreen.ToContent(new Control[] { textBox }) };
            using (UserScreen screen = NewScreen(options))
            {
                var found = Assert.IsType<LORREVEXTextBox>(screen.GetControl("textBox1"));
                Assert.Equal("abc", found.Text);
                Assert.Same(found, Assert.Single(screen.GetControls()));
                // Assert.Throws matches only the exact type, so an unknown name must raise
                // Exception itself, not a subclass.
                Assert.Throws<Exception>(() => screen.GetControl("textBox2"));
                Assert.Equal("UserScreen 1", screen.Text);
            }
        }

        [Fact]
        public void Designer_SavesAddedControlsIntoTheScreenAndItsSetup()
        {
            var options = new UserScreenOptions { CardName = "UserScreen 1", DefaultName = "UserScreen 1" };
            var menuItem = new ToolStripMenuItem();
            using (UserScreen screen = NewScreen(options))
            using (var designer = new Designer(null, screen, menuItem, null, new Type[0], null))
            {
                var button = (LORREVEXButton)designer.AddControl(typeof(LORREVEXButton), new Point(10, 20));
                button.SetEvent = "ButtonPressed";
                designer.AddControl(typeof(LORREVEXTextBox), new Point(10, 60)).Width = 150;
                // While the designer is open, the menu item given to it stays disabled; disposing
                // the designer at the end of the using block enables it again.
                Assert.False(menuItem.Enabled);
                // Save puts both placed controls on the screen and also writes them into the
                // options, as the reload below shows.
                designer.Save();
                Assert.Equal(2, screen.GetControls().Count);
            }
            Assert.True(menuItem.Enabled);

            // The setup is saved and loaded again, as at a restart.
            var serializer = new XmlSerializer(typeof(UserScreenOptions));
            var text = new StringWriter();
            serializer.Serialize(text, options);
            var loaded = (UserScreenOptions)serializer.Deserialize(new StringReader(text.ToString()));
            using (UserScreen screen = NewScreen(loaded))
            {
                // Placed controls get generated names such as lorrevexButton1, and their location,
                // width and SetEvent come back from the saved options.
                var button = Assert.IsType<LORREVEXButton>(screen.GetControl("lorrevexButton1"));
                Assert.Equal(new Point(10, 20), button.Location);
                Assert.Equal("ButtonPressed", button.SetEvent);
                Assert.Equal(150, screen.GetControl("lorrevexTextBox1").Width);
            }
        }

        [Fact]
        public void Toolbox_ListsTheBuiltInTypesOrThoseOfAToolboxFile()
        {
            var toolbox = new Toolbox();
            // With no toolbox file, the built-in tabs are listed, plus a User Controls tab holding
            // the one extra type given.
            var manager = new ToolboxXmlManager(toolbox, new[] { typeof(UserControl) }, null);
            ToolboxTabCollection tabs = manager.PopulateToolboxInfo();
            Assert.Contains(tabs.Single(tab => tab.Name == "LORREVEX Controls").ToolboxItems, item => item.Type == typeof(LORREVEXButton));
            Assert.Contains(tabs.Single(tab => tab.Name == "Frames").ToolboxItems, item => item.Name == "Rectangle");
            Assert.Equal(typeof(UserControl), tabs.Single(tab => tab.Name == "User Controls").ToolboxItems.Single().Type);

            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                    "<ToolboxTabCollection><Toolbox><ToolboxTab><Tab><Name>Mine</Name></Tab><ToolboxItemCollection>" +
                    "<ToolboxItem><Type>System.Windows.Forms.Button</Type></ToolboxItem>" +
                    "<ToolboxItem><Type>LORREVEX.Framework.Controls.LORREVEXTextBox</Type></ToolboxItem>" +
                    "</ToolboxItemCollection></ToolboxTab></Toolbox></ToolboxTabCollection>");
                // Once FilePath names the file, its single tab replaces the built-in ones, and the
                // items take their types' short names.
                toolbox.FilePath = file;
                ToolboxTab tab = Assert.Single(manager.PopulateToolboxInfo());
                Assert.Equal("Mine", tab.Name);
                Assert.Equal(new[] { "Button", "LORREVEXTextBox" }, tab.ToolboxItems.Select(item => item.Name));
            }
            finally
            {
                // Removes the temp file even when an assertion fails.
                File.Delete(file);
            }
        }
    }
}
