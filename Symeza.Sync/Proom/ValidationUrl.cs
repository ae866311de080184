/*
 * Checks a bound value by trying to build a Uri from it, and reports a parse failure or any other
 * exception as an invalid result carrying a message.
 */
using Symeza.Sync.Proom.LocalResources;
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Symeza.Sync.Proom
{
    public class ValidationUrl : ValidationRule
    {
        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        {
            try
            {
                // Only an absolute address parses; a relative or malformed one gives the localized
                // message.
                new Uri((string)value);
            }
            catch (UriFormatException)
            {
                return new ValidationResult(false, Messages.NoUrl);
            }
            catch (Exception ex)
            {
                // A null value makes the Uri constructor throw, and a non-string value fails the
                // cast; either exception's own message becomes the error text.
                return new ValidationResult(false, ex.Message);
            }
            return new ValidationResult(true, null);            
        }
    }
}
