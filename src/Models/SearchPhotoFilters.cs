using System.Collections.Generic;
using Prism.Mvvm;

namespace ChatPointX.Models
{
    /// <summary>
    /// The sort of a photo search, as picked on the advanced filter: by relevance (0), name (1) or
    /// upload time (2), each up or down. Apply turns the picked row into FSort and FSortDesc.
    /// </summary>
    public class SearchPhotoBasicSorter : BindableBase
    {
        public List<string> SortOptions { get; } = new List<string>
        {
            i18n.AppResources.Photo, i18n.AppResources.SortBy_Name_Asc, i18n.AppResources.SortBy_Name_Desc, i18n.AppResources.SortBy_Date_Asc, i18n.AppResources.SortBy_Date_Desc,
        };

        int _sortIndex;
        public int SortIndex
        {
            get { return _sortIndex; }
            set { SetProperty(ref _sortIndex, value); }
        }

        public int FSort { get; private set; }
        public bool FSortDesc { get; private set; }

        public void Apply()
        {
            FSort = SortIndex <= 0 ? 0 : (SortIndex + 1) / 2;
            FSortDesc = SortIndex > 0 && SortIndex % 2 == 0;
        }

        public void Reset()
        {
            SortIndex = 0;
            Apply();
        }
    }

    /// <summary>
    /// The people in the photos, as picked on the advanced filter: gender, age level (1 to 5),
    /// beauty and charisma levels, and the sort. A filter with any of these set is active.
    /// </summary>
    public class SearchPhotoPersonFilter : SearchPhotoBasicSorter
    {
        public List<string> GenderOptions { get; } = new List<string> { "-", i18n.AppResources.Male, i18n.AppResources.Female };
        public List<string> AgeOptions { get; } = new List<string>
        {
            "-", i18n.AppResources.AgeGroup1, i18n.AppResources.AgeGroup2, i18n.AppResources.AgeGroup3, i18n.AppResources.AgeGroup4, i18n.AppResources.AgeGroup5,
        };

        int _genderIndex;
        public int GenderIndex
        {
            get { return _genderIndex; }
            set { SetProperty(ref _genderIndex, value); }
        }

        int _ageIndex;
        public int AgeIndex
        {
            get { return _ageIndex; }
            set { SetProperty(ref _ageIndex, value); }
        }

        public string Gender { get; private set; } = string.Empty;
        public int Age { get; private set; }
        public int Beauty { get; set; }
        public int Charisma { get; set; }

        public new void Apply()
        {
            base.Apply();
            Gender = GenderIndex == 1 ? "Male" : GenderIndex == 2 ? "Female" : string.Empty;
            Age = AgeIndex < 0 ? 0 : AgeIndex;
        }

        public new void Reset()
        {
            GenderIndex = 0;
            AgeIndex = 0;
            Beauty = 0;
            Charisma = 0;
            base.Reset();
            Apply();
        }

        public bool IsPersonFilterActive() => !string.IsNullOrEmpty(Gender) || Age > 0 || Beauty > 0 || Charisma > 0;
    }

    /// <summary>The main colour a photo search asks for, as a photo class ("" for any colour).</summary>
    public class SearchPhotoColorSelector : BindableBase
    {
        public List<string> ColorIDs { get; } = new List<string> { "", "black", "white", "red", "green", "blue", "yellow" };

        int _colorIndex;
        public int ColorIndex
        {
            get { return _colorIndex; }
            set { SetProperty(ref _colorIndex, value); }
        }

        public string GetCurrentSelectedColorID() => ColorIndex > 0 && ColorIndex < ColorIDs.Count ? ColorIDs[ColorIndex] : string.Empty;

        public void Reset()
        {
            ColorIndex = 0;
        }
    }
}
