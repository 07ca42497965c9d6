/*
 * Category tab groups; NONE is 0, the default value.
 */
namespace SellaZo.Models.DB
{
    public enum CategoryUITabGroupEnum
    {
        NONE,
        FASHION,
        ACCESSORY,
        SPECIAL,
        BEAUTY
    };
}
