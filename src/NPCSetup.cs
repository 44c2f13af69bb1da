// Where an NPC of a section starts: distance along the section, lane (1-based, negative for
// oncoming lanes) and a 0..1 speed.
public class NPCSetup
{
	public float distance;
	public bool isOncoming;
	public int lane;
	public float speed;
}
