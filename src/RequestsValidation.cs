/*
 * Checks sign-up fields locally before they are sent. At the first rule that fails, it shows an
 * error dialog through InterfaceManager and returns false. CheckPassword holds the password rules,
 * and Inscription adds IBAN and BIC checks, stripping spaces from those values in the JSONObject
 * before matching. Fields absent from the object are not checked.
 */
using UnityEngine;
using System.Text.RegularExpressions;
using System.Linq;
using System;

public static class RequestsValidation
{
    public static bool CheckPassword(string password)
    {
        // Only lengths below 8 fail, so 8 characters pass this rule. "abcdefgh" then fails the
        // digit rule, and "abcdefg1" passes both.
        if (password.Length < 8)
        {
            InterfaceManager.Instance.ShowCustomError("Erreur", "400", "Votre mot de passe doit faire plus de 8 caractères.");
            return false;
        }

        if (!password.Any(char.IsDigit))
        {
            InterfaceManager.Instance.ShowCustomError("Erreur", "400", "Votre mot de passe doit contenir au moins 1 chiffre.");
            return false;
        }

        return true;
    }


    public static bool InscriptionOwner(JSONObject data)
    {
        if (data.HasField("password"))
        {
            string password = data.GetField("password").GetCleanString();

            // Vérification password
            if (!CheckPassword(password))
            {
                return false;
            }
        }

        return true;
    }

    public static bool Inscription(JSONObject data)
    {
        // Vérification password
        if (data.HasField("password"))
        {
            string password = data.GetField("password").GetCleanString();

            if (!CheckPassword(password))
            {
                return false;
            }
        }


        // Vérification IBAN
        if (data.HasField("bankAccountIBAN"))
        {
            // The stripped value is written back into data even when the match then fails. Letters
            // must be uppercase: "AB12 CDEF 3456 7890" becomes "AB12CDEF34567890" and matches.
            string iban = data.GetField("bankAccountIBAN").GetCleanString().Replace(" ", "");
            data.SetField("bankAccountIBAN", iban);
            Match matchIBAN = Regex.Match(iban, "^[A-Z]{2}[0-9]{2}[A-Z0-9]{10,30}$");

            if (!matchIBAN.Success)
            {
                InterfaceManager.Instance.ShowCustomError("Erreur", "400", "Votre IBAN n'est pas valide.");
                return false;
            }
        }

        // Vérification BIC
        if (data.HasField("bankAccountBIC"))
        {
            string bic = data.GetField("bankAccountBIC").GetCleanString().Replace(" ", "");
            data.SetField("bankAccountBIC", bic);
            // Accepts 8 to 11 characters, so "ABCD EF 12" becomes "ABCDEF12" and matches.
            Match matchBIC = Regex.Match(bic, "^[A-Z]{4}[A-Z]{2}[A-Z0-9]{2}[A-Z0-9]{0,3}$");

            if (!matchBIC.Success)
            {
                InterfaceManager.Instance.ShowCustomError("Erreur", "400", "Votre BIC n'est pas valide.");
                return false;
            }
        }
        

        return true;
    }
}
