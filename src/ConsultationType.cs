/*
 * Lists the consultation types and gives each one a French display label, either from the enum
 * value or from its name as a string.
 */
using System;

public static class ConsultationType
{
    [Serializable]
    public enum TYPE
    {
        CONSLT,
        POSTOP,
        PREVNT,
        URGNCY,
        TCHAT,
    }

    public static string GetLabelFromType(TYPE type)
    {
        switch (type)
        {
            case TYPE.CONSLT:
                return "Consultation";
            case TYPE.POSTOP:
                return "Suivi";
            case TYPE.PREVNT:
                return "Conseil";
            case TYPE.URGNCY:
                return "Urgence";
            case TYPE.TCHAT:
                return "Tchat";
            // Reached only by integer values cast to TYPE that match no member.
            default:
                return "Aucun";
        }
    }
    /// <summary>
    /// Enum.Parse is case-sensitive and throws on names that are not members. "URGNCY" gives
    /// "Urgence".
    /// </summary>
    public static string GetLabelFromTypeString(string type)
    {
        return GetLabelFromType((TYPE)System.Enum.Parse(typeof(TYPE), type));
    }
}
