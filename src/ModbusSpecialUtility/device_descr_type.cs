namespace ModbusSpecialUtility
{
    /// <summary>
    /// What the program knows of the identified model: its name, its service registers and the
    /// values written to them, and which menus it offers.
    /// </summary>
    public class device_descr_type
    {
        public string ModelName = "Unknown";
        public ushort reset_register_addres;
        public ushort reset_value;
        public ushort save_parameters_register_addres;
        public ushort save_parameters_value;
        public ushort reset_error_register_address;
        public ushort reset_error_value;
        public bool service_menu_allowed;
        public bool service_menu_active;
        public bool device_is_programmable;
    }
}
