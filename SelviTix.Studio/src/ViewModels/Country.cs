/*
 * Plain data pair of a numeric id and a display name for a country.
 */
namespace SelviTix.Studio.ViewModels
{
    public class Country
    {
        public int    CountryId   { get; set; }
        public string CountryName { get; set; }

        public Country()
        {

        }
    }
}
