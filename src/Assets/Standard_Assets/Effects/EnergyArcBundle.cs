using UnityEngine;

public class EnergyArcBundle
{
	public EnergyArc[] arcs;
	
	public Material[] material_Arcs;
	public bool syncedArcTimes; // Instead of each EnergyArc created having a different date / start time and therefore appearing / dissapearing at different times, this EnergyArcBundle will "sync" their start times.
	
	public EnergyArcBundle (Material[] _material_Arcs, Mesh _mesh)
	{
        // Each bundle copies the materials, so the colour set in Render tints only this bundle's
        // arcs and not the source assets or other bundles.
        material_Arcs = new Material[_material_Arcs.Length];
        for (int i = 0; i < material_Arcs.Length; i++)
        {
            material_Arcs[i] = new Material (_material_Arcs[i]);
        }

        arcs = new EnergyArc[3];

        syncedArcTimes = false;
        for (int i = 0; i < arcs.Length; i++)
        {
            arcs[i] = new EnergyArc(material_Arcs, _mesh);
        }
	}

	public void Render(Vector3 position_Start, Vector3 position_End, float bendFactor, float yScale, float _arcTimeDuration, Color _color, float alpha)
	{
        for (int i = 0; i < material_Arcs.Length; i++)
        {
            _color.a = alpha;
            material_Arcs[i].color = _color;
        }

        for (int i = 0; i < arcs.Length; i++)
        {
            if (!syncedArcTimes)
                arcs[i].startTime = _arcTimeDuration / arcs.Length * i;
            arcs[i].Render(position_Start, position_End, bendFactor, yScale, _arcTimeDuration);
        }

        syncedArcTimes = true; // This should only update once.
	}
}
