/*
 * Plain data for help screens: a topic holds page counts and its texts, and each text keeps links
 * to the previous and next texts.
 */
using System.Collections.Generic;
using UnityEngine;

public class HelpTopic {
    public string name;
    public int startScreenNumber;
    public int numberOfPages;
    public List<HelpText> helpTexts = new List<HelpText>();
}

public class HelpText {
    public string name;
    public string[] contents;
    public int startPageNumber;
    public HelpText prev;
    public HelpText next;
}
