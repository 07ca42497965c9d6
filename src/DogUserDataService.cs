/*
 * Overrides the random asset tag lookup to return the generated test tag list.
 */
using System.Collections.Generic;
using SellaZo.Models.DB;

public class DogUserDataService : UserDataService  {

    public override IEnumerable<StyleTag> GetRandomAssetTags()
    {
        return AssetTagListGenerator.GenerateTestAssetTagList();
    }
}
