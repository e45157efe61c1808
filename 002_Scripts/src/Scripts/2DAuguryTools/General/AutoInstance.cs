using UnityEngine;
using RalteNex;

/// <summary>
/// Implementers write their state in Save and restore it in Load.
/// </summary>
public interface ISingletonRecovery {
    void Save();
    void Load();
}
