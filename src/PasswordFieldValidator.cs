/*
 * Accepts a password only if it has at least eight characters, a digit and an uppercase letter.
 * For example, Password1 passes, while password1 fails for lack of an uppercase letter.
 */
using UnityEngine;
using System.Linq;

public class PasswordFieldValidator : FieldValidator
{
    public override bool IsValid(string password)
    {
        if (password.Length < 8)
        {
            return false;
        }

        if (!password.Any(char.IsDigit))
        {
            return false;
        }

        if (!password.Any(char.IsUpper))
        {
            return false;
        }

        return true;
    }
}
