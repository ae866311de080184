/*
 * A message text keyed by language id and numeric code.
 */
namespace Symeza.Proteam.Web.Services.REST
{
    public class LanguageMessage
    {
        public int LanguageId { get; set; }
        public int Code { get; set; }
        public string Text { get; set; }
    }
}
