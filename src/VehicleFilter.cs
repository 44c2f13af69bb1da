// Values are the garage radio button indices stored in the VEHICLE_FILTER transient.
public enum VehicleFilter
{
	Purchased = 0,
	Unlocked = 1,
	Locked = 2
}
