namespace BelteTra.CombatModes.Core;

/// <summary>Bom/ruim/neutro; a cor de cada tom fica no cliente.</summary>
public enum BannerTone { Good, Bad, Neutral }
