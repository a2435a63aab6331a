/*
 * Base for built-in sample cities: GetSample runs the subclass's getSampleHelper, names the
 * result, sets its file name to the "#sample:" prefix plus that name, and calls Fixup before
 * returning it.
 */
using CityData = WindowsGame1.CityXaml_1_0_7.City;

namespace WindowsGame1.TestData
{
    public abstract class Sample
    {
        public static readonly string FILENAME_SAMPLE_INDICATOR = "#sample:";

        public abstract string Name { get; }

        public CityData GetSample()
        {
            CityData c = getSampleHelper();
            c.Name = Name;
            c.FileName = FILENAME_SAMPLE_INDICATOR + Name;
            c.Fixup();
            return c;
        }

        protected abstract CityData getSampleHelper();
    }
}
