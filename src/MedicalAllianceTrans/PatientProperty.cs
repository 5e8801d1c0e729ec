/*
 * Parses a patient property code string into a category, a health-care region and an account-sign
 * string, and exposes remark text for the two enums.
 */
namespace ValvoDex.HiS.Extend.MedicalAllianceTrans
{
    public struct PatientProperty
    {
        private CategoryType topLevelCategory;

        private HealthCareRegionType healthCareRegion;

        private string medicalAccountSigns;

        public PatientProperty(string propertyString)
        {
           // The first character must be a digit or int.Parse throws; the cast does not check that
           // the number is a defined CategoryType member.
           topLevelCategory = (CategoryType)int.Parse( propertyString.Substring(0,1));
            if( topLevelCategory == CategoryType.AboardAtOnesOwnExpenses )
            {
                // Only this category reads the second character as the region; every other
                // category gets Local.
                healthCareRegion = (HealthCareRegionType)int.Parse(propertyString.Substring(1, 1));
            }
            else
            {
                healthCareRegion = HealthCareRegionType.Local;
            }

            if (topLevelCategory == CategoryType.LocalAllKindsOfInsured)
            {
                // Needs at least 17 characters: the 16 after the category digit become the signs,
                // and other categories get an empty string.
                medicalAccountSigns = propertyString.Substring(1, 16);
            }
            else
            {
                medicalAccountSigns = string.Empty;
            }


        }

        public CategoryType TopLevelCategory
        {
            get { return topLevelCategory; }
            private set { topLevelCategory = value; }
        }

        public HealthCareRegionType HealthCareRegion
        {
            get { return healthCareRegion; }
            private set { healthCareRegion = value; }
        }

        public string MedicalAccountSigns
        {
            get { return medicalAccountSigns; }
            private set { medicalAccountSigns = value; }
        }

        public string GetTopLevelCategory()
        {
            return ValvoDex.Utils.GetEnumRemarkByValue(typeof(CategoryType), ((int)TopLevelCategory).ToString());
        }

        public string GetHealthCareRegion()
        {
            return ValvoDex.Utils.GetEnumRemarkByValue(typeof(HealthCareRegionType), ((int)HealthCareRegion).ToString());
        }

    }
}
