/*
 * Checks the required and regex validators by putting a field and its validator on a bare WebForms
 * Page and running one validation pass. Required rejects whitespace-only text, an unchecked
 * checkbox and a list whose selected item has an empty value. Regex accepts empty text and leaves
 * emptiness to the required validator.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using Umbraco.Forms.Core.Controls.Validation;
using Xunit;

public class ValidationTests
{
    private static bool Valid(Control field, BaseValidator validator)
    {
        var page = new Page();
        // Validate finds its target by this ID, so both controls must sit on the same page and the
        // two IDs must match.
        field.ID = "field";
        validator.ControlToValidate = "field";
        page.Controls.Add(field);
        page.Controls.Add(validator);
        validator.Validate();
        return validator.IsValid;
    }

    [Fact]
    public void Mandatory_and_regex_fields_are_checked_by_their_validators()
    {
        Assert.False(Valid(new TextBox { Text = "  " }, new RequiredValidator()));
        Assert.True(Valid(new TextBox { Text = "Ann" }, new RequiredValidator()));
        Assert.False(Valid(new CheckBox(), new RequiredValidator()));
        var list = new DropDownList();
        list.Items.Add(new ListItem("choose", ""));
        list.Items.Add(new ListItem("Red", "red"));
        // The first item is selected by default and its value is empty, so the list counts as
        // unanswered until index 1 is chosen.
        Assert.False(Valid(list, new RequiredValidator()));
        list.SelectedIndex = 1;
        Assert.True(Valid(list, new RequiredValidator()));

        Assert.False(Valid(new TextBox { Text = "not mail" }, new RegexValidator { ValidationExpression = @"^\S+@\S+$" }));
        Assert.True(Valid(new TextBox { Text = "a@b.c" }, new RegexValidator { ValidationExpression = @"^\S+@\S+$" }));
        Assert.True(Valid(new TextBox { Text = "" }, new RegexValidator { ValidationExpression = @"^\S+@\S+$" }));
    }
}
