/*
 * Fills a unit info dialog: Show opens the base dialog, loads localized labels through
 * Global.LoadLang, then writes the name, level and class line, derived stats and a comma-separated
 * trait list into the four Text fields. AppendToSb does the joining, and UnitDialogLang holds the
 * label strings.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UnitDialog : DialogBase
{
    public Text nameTxt;
    public Text classTxt;
    public Text statTxt;
    public Text traitTxt;

    public void Show(Unit unit, OnOk onOk = null)
    {
        Show(onOk);
        var lang = Global.LoadLang<UnitDialogLang>();

        var lv = unit.level;

        nameTxt.text = unit.unitName;
        classTxt.text = string.Format("Lv.{0} {1}", lv,
            unit.type == Unit.UnitType.Ranger ? lang.ranger : unit.type == Unit.UnitType.Mage ? lang.mage : lang.warrior);

        // Level is lowered only after the class line uses it, so stats gain (level - 1) increments
        // and a level 1 unit shows its base values.
        --lv;
        // Integer division by 10 truncates, e.g. str 55, strInc 12 at level 3: (55 + 2 * 12) / 10
        // = 7.
        var str = (unit.str + lv * unit.strInc) / 10;
        var dex = (unit.dex + lv * unit.dexInc) / 10;
        var intel = (unit.intel + lv * unit.intInc) / 10;
        var con = (unit.con + lv * unit.conInc) / 10;

        statTxt.text = string.Format("{0}: {1} {2}: {3}\n{4}: {5} {6}: {7}",
            lang.str, str, lang.con, con, lang.dex, dex, lang.intel, intel);

        var sb = new System.Text.StringBuilder();
        // Trait mask bits come first in this fixed order, then the boolean traits; with none set
        // the text is left empty.
        if ((unit.trait & Unit.traitAggressive) != 0) AppendToSb(sb, lang.aggressive);
        if ((unit.trait & Unit.traitAwareness) != 0) AppendToSb(sb, lang.awareness);
        if ((unit.trait & Unit.traitPushy) != 0) AppendToSb(sb, lang.pushy);
        if ((unit.trait & Unit.traitIcy) != 0) AppendToSb(sb, lang.icy);
        if ((unit.trait & Unit.traitDisarm) != 0) AppendToSb(sb, lang.disarm);
        if (unit.stealth) AppendToSb(sb, lang.stealth);
        if (unit.critical) AppendToSb(sb, lang.critical);
        if (unit.block) AppendToSb(sb, lang.block);
        if (unit.resistant) AppendToSb(sb, lang.resistant);
        if (unit.vampiric) AppendToSb(sb, lang.vampiric);

        traitTxt.text = sb.ToString();
    }

    static void AppendToSb(System.Text.StringBuilder sb, string str)
    {
        // The separator goes only before entries after the first, so the list never starts with a
        // comma.
        if (sb.Length > 0) sb.Append(", ");
        sb.Append(str);
    }

    [Serializable]
    public class UnitDialogLang
    {
        public string warrior;
        public string ranger;
        public string mage;
        public string str;
        public string con;
        public string dex;
        public string intel;

        public string aggressive;
        public string awareness;
        public string pushy;
        public string icy;
        public string disarm;
        public string stealth;
        public string critical;
        public string block;
        public string resistant;
        public string vampiric;
    }
}
