/*
 * Builds the sidebar menu for the signed-in user. The GET action finds the user's row by identity
 * name and returns an ordered list of menu items that depends on the IsAdmin flag.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using TalvoDor.SmartGlyc.Database.SQLiteUtlis;
using TalvoDor.SmartGlyc.Models.Menu;

namespace TalvoDor.SmartGlyc.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class MenuController : ControllerBase
    {
        private readonly ILogger<MenuController> _logger;

        public MenuController(ILogger<MenuController> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Requires an authenticated caller, so the identity name read below comes from the
        /// framework's authentication step.
        /// </summary>
        [HttpGet]
        [Authorize]
        public ActionResult<List<Item>> Get()
        {
            string username = this.User.Identity?.Name;

            // The username comes from the authenticated identity, and the query is parameterized
            // with it. If no matching row exists, the caller gets 401.
            Models.Database.User user_info = ConfigDBConnection.Query<Models.Database.User>("SELECT * FROM \"user\" WHERE username = ?", username).FirstOrDefault();
            if (user_info == null)
            {
                return Unauthorized();
            }

            List<Item> _menus = new List<Item> { };

            // Every user gets this entry first and the system-config entry last, with the
            // role-specific entries in between.
            _menus.Add(new Item { Guid = "A1", Name = "menu_html_text_log", Img = "../images/sidebar-icons/calendar.svg#b", Url = "/main" });
            // Example: a non-admin gets A1, B1, C1, D1, F1, which is five items, while an admin
            // gets A1, E1, G1, F1, which is four.
            if (!user_info.IsAdmin)
            {
                _menus.Add(new Item { Guid = "B1", Name = "menu_html_text_importdata", Img = "../images/sidebar-icons/import.svg#b", Url = "/import" });
                _menus.Add(new Item { Guid = "C1", Name = "menu_html_text_report", Img = "../images/sidebar-icons/report.svg#b", Url = "/report" });
                _menus.Add(new Item { Guid = "D1", Name = "menu_html_text_userdata", Img = "../images/sidebar-icons/information.svg#b", Url = "/information" });
            }
            else
            {
                _menus.Add(new Item { Guid = "E1", Name = "menu_html_text_patientsdata", Img = "../images/sidebar-icons/patients.svg#b", Url = "/patients" });
                _menus.Add(new Item { Guid = "G1", Name = "menu_html_text_manager", Img = "../images/sidebar-icons/manager.svg#b", Url = "/account_management" });
            }
            _menus.Add(new Item { Guid = "F1", Name = "menu_html_text_sysconfig", Img = "../images/sidebar-icons/system-config.svg#b", Url = "/system-config" });

            // The list converts implicitly to ActionResult, so it is returned as a 200 response
            // with the list as its body.
            return _menus;
        }
    }

}
