/*
 * Plain fields of a car-model update request; CarKit holds no fields.
 */
using UnityEngine;

public class UpdateCarModelAPIPayload
{
    public string player_id;
    public string car_id;
    public string type;
    public string tournament_id;
    public bool apply;
    public CarKit kit;
}

public class CarKit
{
}
