/*
 * Builds style tags from the products the user has on sale by summing each tag's score across
 * those products, turning each sum into a jittered average, and returning one of the resulting
 * tags. Product data comes from the furniture service and tag scores from the injected user data
 * service.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections.ObjectModel;
using SellaZo.Models.DB;

public class AssetTagListGenerator 
{
    UserDataService _userDataService;

    public AssetTagListGenerator(UserDataService userDataService)
    {
        _userDataService = userDataService;
    }

    public IList<StyleTag> GenerateAssetTagList()
    {

        ObservableCollection<SellaZo.Services.OmgFurniture> listOfProducts = GameController.Instance.FurnitureService.FurnitureList;
        Dictionary<string, int> t = new Dictionary<string, int>();
        int productCount = listOfProducts.Count;

        foreach (SellaZo.Services.OmgFurniture productView in listOfProducts)
        {
            // Unsold products add no tags but still count in productCount, so they pull the
            // averages down.
            if (productView.OnSaleQuantity <= 0)
                continue; // no need for this product tags - IF user don't have this item

            var styleTags = _userDataService.GetAssetTagList(StyleTag.ObjectTypeEnum.Product, productView.OnSaleProductId);
            foreach (StyleTag st in styleTags)
            {
                if (!t.ContainsKey(st.TagName))
                    t.Add(st.TagName, st.Score);
                else t[st.TagName] += st.Score;
            }
        }

        List<StyleTag> tagList = new List<StyleTag>();
        foreach (string key in t.Keys)
        {      
            // Integer division, then a jitter of -3 to 2. For example, a sum of 25 over 4 products
            // gives 6, so the result is 3 to 8.
            int averagePoint = Mathf.RoundToInt(t[key] / productCount + Random.Range(-3, 3));
            // The result is clamped so every tag has a score of at least 1.
            if (averagePoint < 1)
                averagePoint = 1;

            tagList.Add(new StyleTag() { TagName = key, Score = averagePoint });
        }

        List<StyleTag> returnList = new List<StyleTag>();

        // get some randomness here:
        if (tagList.Count > 0)
        {
            // Only one tag is added, so the result holds at most one element and is empty when no
            // tags were found.
            returnList.Add(tagList.GetRandomElement());
        }

        return returnList;
    }

    /// <summary>
    /// Returns a fixed three-tag list with zero scores.
    /// </summary>
    public IList<StyleTag> GenerateTestAssetTagList()
    {
        List<StyleTag> tagList = new List<StyleTag>();
        tagList.Add(new StyleTag() { TagName = "cute", Score = 0 });
        tagList.Add(new StyleTag() { TagName = "casual", Score = 0 });
        tagList.Add(new StyleTag() { TagName = "classy", Score = 0 });
        return tagList;
    }
}
