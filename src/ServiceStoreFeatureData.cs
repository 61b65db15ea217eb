using System;
using System.Collections.Generic;
using DorvaDex.Data;

/// <summary>
/// Service store feature data.
/// </summary>
public class ServiceStoreFeatureData : ServiceData
{
    #region Constructors
    public ServiceStoreFeatureData()
    {
        
    }
    
    /// <summary>
    /// Builds and fills the record in one step from a server reply.
    /// </summary>
    public ServiceStoreFeatureData(JSONObject json)
    {
        Map(json);
    }
    #endregion
    
    #region Properties
    /// <summary>
    /// Gets or sets the min rarity.
    /// </summary>
    /// <value>The min rarity.</value>
    public int RarityMin
    {
        get;
        set;
    }
    
    public int RarityMax
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the sets.
    /// </summary>
    /// <value>The sets.</value>
    public List<int> Sets
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the traits.
    /// </summary>
    /// <value>The traits.</value>
    public List<string> Traits
    {
        get;
        set;
    }
    #endregion
    
    #region Overrides
    public override void Map(JSONObject json)
    {
        // Missing rarity bounds default to 0 for both the minimum and the maximum.
        this.RarityMin = JSONUtils.ToJSONInt(json, "min_rarity", 0);
        this.RarityMax = JSONUtils.ToJSONInt(json, "max_rarity", 0);
        
        // Sets arrives as one comma-separated string. For example "3,x,7" gives [3, 7]; pieces
        // that are not integers are dropped without notice.
        this.Sets = new List<int>();
        string Str = JSONUtils.ToJSONString(json, "set", string.Empty);
        // An empty or missing "set" leaves Sets as an empty list, never null.
        if (Str.Length > 0)
        {
            Array.ForEach(Str.Split(','), x =>
            {
                int output = 0;
                if (Int32.TryParse(x, out output))
                {
                    this.Sets.Add(output);
                }
            });
        }

        // Traits come from the "type" field and are split without trimming or filtering. For
        // example "a,,b" gives ["a", "", "b"], so spaces and empty entries are kept.
        this.Traits = new List<string>();
        Str = JSONUtils.ToJSONString(json, "type", string.Empty);
        if (Str.Length > 0)
        {
            Array.ForEach(Str.Split(','), x =>
            {
                this.Traits.Add(x);
            });
        }
    }
    #endregion
}
