/*
 * Holds a recipe's ordered elements and its named records, where each record's values line up with
 * the elements by index. Both collections are created on first read, with the recipe as their
 * owner, so callers never see null unless one is set to null.
 */
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Recipe
{
    /// <summary>
    /// 配方：成分与记录
    /// </summary>
    public class Recipe : BaseObject
    {
        private ObjectCollection<Recipe, Element> _elements;
        private ObjectCollection<Recipe, Record> _records;

        public ObjectCollection<Recipe, Element> Elements
        {
            get { return _elements ?? (_elements = new ObjectCollection<Recipe, Element>(this)); }
            set { _elements = value; }
        }

        public ObjectCollection<Recipe, Record> Records
        {
            get { return _records ?? (_records = new ObjectCollection<Recipe, Record>(this)); }
            set { _records = value; }
        }

        public void AddRecipeElement(Element element)
        {
            Elements.Add(element);
        }

        public void AddRecipeRecord(Record record)
        {
            Records.Add(record);
        }

        /// <summary>
        /// 清空成分与记录
        /// </summary>
        public void ClearRecipe()
        {
            // Elements and records are cleared together, so the recipe is never left with records
            // whose values belong to removed elements.
            Elements.Clear();
            Records.Clear();
        }
    }
}
