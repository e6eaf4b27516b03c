namespace GALREVAN.Dictionary.Models;

// Messages the repositories name in their errors.
public static class Resource
{
    public static string CodeMissing => "The code is missing.";
}
