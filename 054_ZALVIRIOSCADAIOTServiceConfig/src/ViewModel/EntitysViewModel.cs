/*
 * Builds one EntityViewModel child for each EntityEto in the given list, and does so once, from
 * the constructor. A null list is replaced by an empty one, so there are no children and no error.
 * SaveModel does nothing here.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.IOTService;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.IOTServiceConfig.ViewModel
{
    /// <summary>
    /// 实体列表：每个EntityEto一个EntityViewModel
    /// </summary>
    public class EntitysViewModel : BaseCollectionViewModel<EntityViewModel>
    {
        private readonly List<EntityEto> _entitys;

        public EntitysViewModel(List<EntityEto> entitys)
        {
            _entitys = entitys ?? new List<EntityEto>();
            LoadModel();
        }

        public override void LoadModel()
        {
            foreach (var item in _entitys)
            {
                AddChild(new EntityViewModel(item));
            }
        }

        public override void SaveModel()
        {
        }
    }
}
