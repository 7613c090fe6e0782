/*
 * Validates bound text as an email address; null, empty or non-string values pass, and any other
 * text must match the pattern.
 */
using System.Windows.Controls;
using System.Text.RegularExpressions;

namespace ObriTo
{
    public class EmailValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            var email = value as string;

            if (email != null
                && email.Length > 0
                && !Regex.IsMatch((string)value, @"^[a-zA-Z][\w\.-]*[a-zA-Z0-9]@[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$"))
            {
                return new ValidationResult(false, "Incorrect email format");
            }

            return new ValidationResult(true, null);
        }
    }
}
