/*
 * Holds icon class-name strings, each the word "glyphicon-" followed by the icon's name. Code in
 * this assembly can refer to an icon by a compile-time constant instead of repeating the literal.
 */
namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    /// <summary>
    /// `const` members are substituted into the code that reads them, so changing a value needs
    /// that code rebuilt. Member names use underscores where the strings use hyphens: `star_empty`
    /// is "glyphicon-star-empty".
    /// </summary>
    internal class GlyphiconKey
    {
        internal const string asterisk = "glyphicon-asterisk";

        internal const string plus = "glyphicon-plus";

        /// <summary>
        /// `euro` and `eur` are separate members with different class strings.
        /// </summary>
        internal const string euro = "glyphicon-euro";

        internal const string eur = "glyphicon-eur";

        internal const string minus = "glyphicon-minus";

        internal const string cloud = "glyphicon-cloud";

        internal const string envelope = "glyphicon-envelope";

        internal const string pencil = "glyphicon-pencil";

        internal const string glass = "glyphicon-glass";

        internal const string music = "glyphicon-music";

        internal const string search = "glyphicon-search";

        internal const string heart = "glyphicon-heart";

        internal const string star = "glyphicon-star";

        internal const string star_empty = "glyphicon-star-empty";

        internal const string user = "glyphicon-user";

        internal const string film = "glyphicon-film";

        internal const string th_large = "glyphicon-th-large";

        internal const string th = "glyphicon-th";

        internal const string th_list = "glyphicon-th-list";

        internal const string ok = "glyphicon-ok";

        internal const string remove = "glyphicon-remove";

        internal const string zoom_in = "glyphicon-zoom-in";

        internal const string zoom_out = "glyphicon-zoom-out";

        internal const string off = "glyphicon-off";

        internal const string signal = "glyphicon-signal";

        internal const string cog = "glyphicon-cog";

        internal const string trash = "glyphicon-trash";

        internal const string home = "glyphicon-home";

        internal const string file = "glyphicon-file";

        internal const string time = "glyphicon-time";

        internal const string road = "glyphicon-road";

        internal const string download_alt = "glyphicon-download-alt";

        internal const string download = "glyphicon-download";

        internal const string upload = "glyphicon-upload";

        internal const string inbox = "glyphicon-inbox";

        internal const string play_circle = "glyphicon-play-circle";

        internal const string repeat = "glyphicon-repeat";

        internal const string refresh = "glyphicon-refresh";

        internal const string list_alt = "glyphicon-list-alt";

        /// <summary>
        /// The @ prefix lets the keyword `lock` serve as the member name. The string value has no
        /// @.
        /// </summary>
        internal const string @lock = "glyphicon-lock";

        internal const string flag = "glyphicon-flag";

        internal const string headphones = "glyphicon-headphones";

        internal const string volume_off = "glyphicon-volume-off";

        internal const string volume_down = "glyphicon-volume-down";

        internal const string volume_up = "glyphicon-volume-up";

        internal const string qrcode = "glyphicon-qrcode";

        internal const string barcode = "glyphicon-barcode";

        internal const string tag = "glyphicon-tag";

        internal const string tags = "glyphicon-tags";

        internal const string book = "glyphicon-book";

        internal const string bookmark = "glyphicon-bookmark";

        internal const string print = "glyphicon-print";

        internal const string camera = "glyphicon-camera";

        internal const string font = "glyphicon-font";

        internal const string bold = "glyphicon-bold";

        internal const string italic = "glyphicon-italic";

        internal const string text_height = "glyphicon-text-height";

        internal const string text_width = "glyphicon-text-width";

        internal const string align_left = "glyphicon-align-left";

        internal const string align_center = "glyphicon-align-center";

        internal const string align_right = "glyphicon-align-right";

        internal const string align_justify = "glyphicon-align-justify";

        internal const string list = "glyphicon-list";

        internal const string indent_left = "glyphicon-indent-left";

        internal const string indent_right = "glyphicon-indent-right";

        internal const string facetime_video = "glyphicon-facetime-video";

        internal const string picture = "glyphicon-picture";

        internal const string map_marker = "glyphicon-map-marker";

        internal const string adjust = "glyphicon-adjust";

        internal const string tint = "glyphicon-tint";

        internal const string edit = "glyphicon-edit";

        internal const string share = "glyphicon-share";

        internal const string check = "glyphicon-check";

        internal const string move = "glyphicon-move";

        internal const string step_backward = "glyphicon-step-backward";

        internal const string fast_backward = "glyphicon-fast-backward";

        internal const string backward = "glyphicon-backward";

        internal const string play = "glyphicon-play";

        internal const string pause = "glyphicon-pause";

        internal const string stop = "glyphicon-stop";

        internal const string forward = "glyphicon-forward";

        internal const string fast_forward = "glyphicon-fast-forward";

        internal const string step_forward = "glyphicon-step-forward";

        internal const string eject = "glyphicon-eject";

        internal const string chevron_left = "glyphicon-chevron-left";

        internal const string chevron_right = "glyphicon-chevron-right";

        internal const string plus_sign = "glyphicon-plus-sign";

        internal const string minus_sign = "glyphicon-minus-sign";

        internal const string remove_sign = "glyphicon-remove-sign";

        internal const string ok_sign = "glyphicon-ok-sign";

        internal const string question_sign = "glyphicon-question-sign";

        internal const string info_sign = "glyphicon-info-sign";

        internal const string screenshot = "glyphicon-screenshot";

        internal const string remove_circle = "glyphicon-remove-circle";

        internal const string ok_circle = "glyphicon-ok-circle";

        internal const string ban_circle = "glyphicon-ban-circle";

        internal const string arrow_left = "glyphicon-arrow-left";

        internal const string arrow_right = "glyphicon-arrow-right";

        internal const string arrow_up = "glyphicon-arrow-up";

        internal const string arrow_down = "glyphicon-arrow-down";

        internal const string share_alt = "glyphicon-share-alt";

        internal const string resize_full = "glyphicon-resize-full";

        internal const string resize_small = "glyphicon-resize-small";

        internal const string exclamation_sign = "glyphicon-exclamation-sign";

        internal const string gift = "glyphicon-gift";

        internal const string leaf = "glyphicon-leaf";

        internal const string fire = "glyphicon-fire";

        internal const string eye_open = "glyphicon-eye-open";

        internal const string eye_close = "glyphicon-eye-close";

        internal const string warning_sign = "glyphicon-warning-sign";

        internal const string plane = "glyphicon-plane";

        internal const string calendar = "glyphicon-calendar";

        internal const string random = "glyphicon-random";

        internal const string comment = "glyphicon-comment";

        internal const string magnet = "glyphicon-magnet";

        internal const string chevron_up = "glyphicon-chevron-up";

        internal const string chevron_down = "glyphicon-chevron-down";

        internal const string retweet = "glyphicon-retweet";

        internal const string shopping_cart = "glyphicon-shopping-cart";

        internal const string folder_close = "glyphicon-folder-close";

        internal const string folder_open = "glyphicon-folder-open";

        internal const string resize_vertical = "glyphicon-resize-vertical";

        internal const string resize_horizontal = "glyphicon-resize-horizontal";

        internal const string hdd = "glyphicon-hdd";

        internal const string bullhorn = "glyphicon-bullhorn";

        internal const string bell = "glyphicon-bell";

        internal const string certificate = "glyphicon-certificate";

        internal const string thumbs_up = "glyphicon-thumbs-up";

        internal const string thumbs_down = "glyphicon-thumbs-down";

        internal const string hand_right = "glyphicon-hand-right";

        internal const string hand_left = "glyphicon-hand-left";

        internal const string hand_up = "glyphicon-hand-up";

        internal const string hand_down = "glyphicon-hand-down";

        internal const string circle_arrow_right = "glyphicon-circle-arrow-right";

        internal const string circle_arrow_left = "glyphicon-circle-arrow-left";

        internal const string circle_arrow_up = "glyphicon-circle-arrow-up";

        internal const string circle_arrow_down = "glyphicon-circle-arrow-down";

        internal const string globe = "glyphicon-globe";

        internal const string wrench = "glyphicon-wrench";

        internal const string tasks = "glyphicon-tasks";

        internal const string filter = "glyphicon-filter";

        internal const string briefcase = "glyphicon-briefcase";

        internal const string fullscreen = "glyphicon-fullscreen";

        internal const string dashboard = "glyphicon-dashboard";

        internal const string paperclip = "glyphicon-paperclip";

        internal const string heart_empty = "glyphicon-heart-empty";

        internal const string link = "glyphicon-link";

        internal const string phone = "glyphicon-phone";

        internal const string pushpin = "glyphicon-pushpin";

        internal const string usd = "glyphicon-usd";

        internal const string gbp = "glyphicon-gbp";

        internal const string sort = "glyphicon-sort";

        internal const string sort_by_alphabet = "glyphicon-sort-by-alphabet";

        internal const string sort_by_alphabet_alt = "glyphicon-sort-by-alphabet-alt";

        internal const string sort_by_order = "glyphicon-sort-by-order";

        internal const string sort_by_order_alt = "glyphicon-sort-by-order-alt";

        internal const string sort_by_attributes = "glyphicon-sort-by-attributes";

        internal const string sort_by_attributes_alt = "glyphicon-sort-by-attributes-alt";

        /// <summary>
        /// `unchecked` is also a C# keyword, hence the @ prefix on the member name only.
        /// </summary>
        internal const string @unchecked = "glyphicon-unchecked";

        internal const string expand = "glyphicon-expand";

        internal const string collapse_down = "glyphicon-collapse-down";

        internal const string collapse_up = "glyphicon-collapse-up";

        internal const string log_in = "glyphicon-log-in";

        internal const string flash = "glyphicon-flash";

        internal const string log_out = "glyphicon-log-out";

        internal const string new_window = "glyphicon-new-window";

        internal const string record = "glyphicon-record";

        internal const string save = "glyphicon-save";

        internal const string open = "glyphicon-open";

        internal const string saved = "glyphicon-saved";

        internal const string import = "glyphicon-import";

        internal const string export = "glyphicon-export";

        internal const string send = "glyphicon-send";

        internal const string floppy_disk = "glyphicon-floppy-disk";

        internal const string floppy_saved = "glyphicon-floppy-saved";

        internal const string floppy_remove = "glyphicon-floppy-remove";

        internal const string floppy_save = "glyphicon-floppy-save";

        internal const string floppy_open = "glyphicon-floppy-open";

        internal const string credit_card = "glyphicon-credit-card";

        internal const string transfer = "glyphicon-transfer";

        internal const string cutlery = "glyphicon-cutlery";

        internal const string header = "glyphicon-header";

        internal const string compressed = "glyphicon-compressed";

        internal const string earphone = "glyphicon-earphone";

        internal const string phone_alt = "glyphicon-phone-alt";

        internal const string tower = "glyphicon-tower";

        internal const string stats = "glyphicon-stats";

        internal const string sd_video = "glyphicon-sd-video";

        internal const string hd_video = "glyphicon-hd-video";

        internal const string subtitles = "glyphicon-subtitles";

        internal const string sound_stereo = "glyphicon-sound-stereo";

        internal const string sound_dolby = "glyphicon-sound-dolby";

        /// <summary>
        /// Digits in the member name follow the same mapping: `sound_5_1` is "glyphicon-sound-5-1".
        /// </summary>
        internal const string sound_5_1 = "glyphicon-sound-5-1";

        internal const string sound_6_1 = "glyphicon-sound-6-1";

        internal const string sound_7_1 = "glyphicon-sound-7-1";

        internal const string copyright_mark = "glyphicon-copyright-mark";

        internal const string registration_mark = "glyphicon-registration-mark";

        internal const string cloud_download = "glyphicon-cloud-download";

        internal const string cloud_upload = "glyphicon-cloud-upload";

        internal const string tree_conifer = "glyphicon-tree-conifer";

        internal const string tree_deciduous = "glyphicon-tree-deciduous";
    }
}
