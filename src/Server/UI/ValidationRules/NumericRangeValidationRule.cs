/*
 * WPF validation rule that accepts a value only if its string form parses as an int between
 * MinValue and MaxValue inclusive; any other value fails with Message.
 */
namespace Server.UI.ValidationRules
{
    using System.Globalization;
    using System.Windows.Controls;

    class NumericRangeValidationRule : ValidationRule
    {
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public string Message { get; set; }

        public NumericRangeValidationRule()
        {
            // The defaults span the whole int range, so without configured bounds the rule only
            // checks that the value parses.
            this.MinValue = int.MinValue;
            this.MaxValue = int.MaxValue;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null)
            {
                return new ValidationResult(false, Message);
            }

            int number;
            // With bounds 1 and 65535, "80" passes, "0" fails the range check, and "8o" fails
            // here.
            if (!int.TryParse(value.ToString(), out number))
            {
                return new ValidationResult(false, Message);
            }

            // Check our number is in the correct range
            if (number < this.MinValue || number > this.MaxValue)
            {
                return new ValidationResult(false, Message);
            }

            // otherwise - all is fine
            return ValidationResult.ValidResult;
        }
    }
}
