/*
 * WPF binding rule that accepts a login only when the value is a string with at least one
 * non-whitespace character, and otherwise returns a failed result with a message.
 */
using Symeza.Sync.Proom.LocalResources;
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Symeza.Sync.Proom
{
    public class ValidationLogin : ValidationRule
    {
        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        {
            var inputString = String.Empty;
            try
            {
                // A non-string value throws here and its exception message becomes the error,
                // while null casts without throwing.
                inputString = ((String)value);
            }
            catch (Exception ex)
            {
                return new ValidationResult(false, ex.Message);
            }

            // Trimming makes whitespace-only input such as "   " fail just like empty input.
            if (inputString == null || String.IsNullOrEmpty(inputString.Trim()))
            {
                return new ValidationResult(false, Messages.NoLogin);
            }
            return new ValidationResult(true, null);            
        }
    }
}
