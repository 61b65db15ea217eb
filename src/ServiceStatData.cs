/*
 * Carries a named stat value, with an optional next value and icon, for display using Unity
 * colors.
 */
using DorvaDex.Data;
using UnityEngine;

public class ServiceStatData : ServiceData
{
    public string name;
    public string val;
    public string nextVal;
    public string icon;
    public Color color;
    public Color valueColor;
    public string skill_id;
    public bool isLocked;
    public string desc;
    /// <summary>
    /// Both constructors start valueColor as white, while color keeps its default Color unless set
    /// later.
    /// </summary>
    public ServiceStatData(string name, string val){
        this.name = name;
        this.val = val;
        nextVal = null;
        valueColor = Color.white;
    }
    public ServiceStatData(string name, string val, string nextVal, string icon = null){
        this.name = name;
        this.val = val;
        this.nextVal = nextVal;
        this.icon = icon;
        valueColor = Color.white;
    }
}
