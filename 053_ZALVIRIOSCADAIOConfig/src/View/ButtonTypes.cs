/*
 * Enumerates button kinds, numbered from btn_none as 0 up to btn_play as 8.
 */
namespace ZALVIRIO.SCADA.IOConfig.View
{
    public enum ButtonTypes
    {
        btn_none,
        btn_del,
        btn_add,
        btn_fav,
        btn_add_entity,
        btn_edit,
        btn_lable_clear,
        btn_open_file,
        btn_play
    }

}
