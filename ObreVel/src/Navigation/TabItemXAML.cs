/*
 * One button of the navigation bar (a tab, the back button or the options button) as the skin's
 * navigation data gives it: its caption and the page it opens. XamlPartNames.PART_LAST_VISITED_PAGE
 * as the page means the page visited before.
 */
using System;

namespace ObreVel.Navigation
{
    [SerializableAttribute]
    public class TabItemXAML
    {
        public string Title { get; set; }

        public string PageName { get; set; }
    }
}
