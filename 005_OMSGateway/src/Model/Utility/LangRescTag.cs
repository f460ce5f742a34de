/*
 * Declares two internal enums of tag names, LangRescTag and LangRescTagSuffix, whose members have
 * no explicit values and are numbered separately, each from zero in declaration order.
 */
namespace OMSGateway.Model.Utility
{
    /// <summary>
    /// Members take implicit values by position, so lang_main_hybrid_gateway is 0 and
    /// lang_Msg_can_not_set_working_directory is 24; inserting or reordering members shifts every
    /// later value.
    /// </summary>
    enum LangRescTag
    {
        lang_main_hybrid_gateway,
        lang_menu_open,
        lang_menu_exit,
        lang_settings_rename,
        lang_Msg_title,
        lang_Msg_error_title,

        lang_MsgPart_app_init_error,
        lang_MsgPart_AppInit_set_working_directory_error,
        lang_MsgPart_AppInit_guid_generation_error,
        lang_MsgPart_AppInit_user_setting_error,
        lang_MsgPart_AppInit_user_setting_error_reset,
        lang_MsgPart_AppInit_gateway_settings_error,
        lang_MsgPart_AppInit_gateway_settings_error_reset,
        lang_MsgPart_AppInit_all_settings_error_reset,
        lang_MsgPart_AppInit_grpc_error,
        lang_MsgPart_AppInit_argument_error_should_open_from_omsl,

        lang_MsgPart_time_diff_error,
        lang_MsgPart_ntp_connect_error,

        lang_MsgPart_Azure_decrypt_error,
        lang_MsgPart_Azure_activate_error,
        lang_MsgPart_Azure_activate_paired_error,
        lang_MsgPart_Azure_activate_account_error,
        lang_MsgPart_Azure_dps_connection_failed,
        lang_MsgPart_Azure_dps_connection_error,

        lang_Msg_can_not_set_working_directory,
    }
    /// <summary>
    /// Numbered independently of LangRescTag, so lang_msg_1_is_already_running is 0, the same
    /// underlying value as lang_main_hybrid_gateway.
    /// </summary>
    enum LangRescTagSuffix
    {
        lang_msg_1_is_already_running,
        lang_msg_1_end_with_retry,
        lang_msg_1_notify_balloon_tip_background,
    }
}
