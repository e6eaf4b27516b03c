/*
 * Carries the dictionary database's connection string as a settable configuration object.
 */
namespace GALREVAN.Dictionary.DB.Configs;

public class DictionaryDbSettings
{
    public string ConnectionString { get; set; }
}
