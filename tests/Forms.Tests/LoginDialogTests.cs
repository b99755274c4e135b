/*
 * LoginDialog compares a password's GetHashCode against the values in PasswordList; AccessIndex is
 * the position of the matching entry, or -1 if none matches.
 */
using System.Windows.Forms;
using Obroria.Windows.Forms;
using Xunit;

namespace Forms.Tests
{
	public class LoginDialogTests
	{
		static Form Type(Form f, string password)
		{
			Ui.Named<TextBox>(f, "_passwordBox").Text = password;
			Ui.Click(f, "Ok");
			return f;
		}

		[Fact]
		public void RightPasswordGivesItsIndex()
		{
			using (var d = new LoginDialog()) {
				// "service" is the second entry, so its index is 1.
				d.PasswordList.Add("user".GetHashCode());
				d.PasswordList.Add("service".GetHashCode());
				DialogResult result = Ui.Modal(() => d.ShowDialog(), f => Type(f, "service"));
				Assert.Equal(DialogResult.OK, result);
				Assert.False(d.AccessDenied);
				Assert.Equal(1, d.AccessIndex);
			}
		}

		[Fact]
		public void WrongPasswordsUpToMaxTrialsDenyAccess()
		{
			using (var d = new LoginDialog { MaxTrials = 2 }) {
				d.PasswordList.Add("user".GetHashCode());
				// Each wrong password shows a message box, which is confirmed with OK. After
				// MaxTrials attempts the dialog closes with OK, but with access denied.
				DialogResult result = Ui.Modal(() => d.ShowDialog(),
					f => Type(f, "guess"),
					box => Ui.Click(box, "OK"),
					f => Type(f, "again"),
					box => Ui.Click(box, "OK"));
				Assert.Equal(DialogResult.OK, result);
				Assert.True(d.AccessDenied);
				Assert.Equal(-1, d.AccessIndex);
			}
		}
	}
}
