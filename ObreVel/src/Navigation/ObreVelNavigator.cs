/*
 * Serializable data for page navigation: a list of pages, each with a name, a group, back and
 * options buttons, and tab items.
 */
using System;
using System.Collections.Generic;

namespace ObreVel.Navigation
{
    [SerializableAttribute]
    public class NavigatorPages
    {
        public List<NavigatorPage> Pages;
    }

    [SerializableAttribute]
    public class NavigatorPage
    {
        public string Name;
        public string GroupName;
        public TabItemXAML BackButton;
        public TabItemXAML OptionsButton;
        public List<TabItemXAML> TabItems;
    }
}
