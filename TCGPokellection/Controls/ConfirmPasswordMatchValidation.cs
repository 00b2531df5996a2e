/*
 * Checks a confirm-password value against the current text of the linked Password field, and fails
 * on null or non-string input.
 */
using InputKit.Shared.Validations;
using UraniumUI.Material.Controls;

namespace TCGPokellection.Controls
{
    public class ConfirmPasswordMatchValidation : IValidation
    {
        public string Message { get; set; } = "Password does not match";
        public TextField Password { get; set; } = new TextField();

        public bool Validate(object value)
        {
            string confirmPassword = value as string;

            if (confirmPassword != null)
            {
                // The text is read at validation time, so later Password edits count.
                return confirmPassword == this.Password.Text;
            }

            return false;
        }
    }
}
