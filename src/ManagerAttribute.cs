/*
 * Marks a manager property. InitStageArg sets the nullable InitStage, because attribute arguments
 * cannot be nullable, and reads 0 when it is unset.
 */
using System;

[AttributeUsage(AttributeTargets.Property)]
public class ManagerAttribute : System.Attribute
{
    public int? InitStage;

    public int InitStageArg
    {
        get { return InitStage.GetValueOrDefault(); }
        set { InitStage = value; }
    }

    public string CustomHookup;
}
