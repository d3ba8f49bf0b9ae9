/*
 * Field validator accepting only text that System.Net.Mail.MailAddress parses back to exactly the
 * same address.
 */
using System.Net.Mail;

public class EmailFieldValidator : FieldValidator
{
    public override bool IsValid(string email)
    {
        if (email.Trim().EndsWith("."))
        {
            return false;
        }
        try
        {
            var addr = new System.Net.Mail.MailAddress(@email);
            // The exact match rejects forms the parser accepts but rewrites, such as a display
            // name followed by an address in angle brackets, whose Address is only the inner part.
            return addr.Address == @email;
        }
        catch
        {
            return false;
        }
    }
}
