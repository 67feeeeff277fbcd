/*
 * Drives a car with the arrow keys through four WheelColliders. The directDrive flag picks which
 * of two drive methods runs. Start looks up the four suspension parts from CarLogic. Unless
 * directDrive is set, it also initialises the car and takes each wheel collider from its
 * suspension's GameObject. Each frame, Update sends input to one drive method; both use the same
 * key mapping, where the rear wheels get torque and the front wheels steer.
 */
using UnityEngine;
using JALVIVIK.Vehicle;

/// <summary>
/// DirectDrive是把物理模拟算法与Wheelcollider使用算法分开,让玩家选择其中一种. 不要同时选中
/// </summary>
public class GreenCarController : MonoBehaviour {
    public bool directDrive;
    public CarLogic car;
    public Frame frame;
    public Body body;
    public Bumper bumper1, bumper2;//保险杠
    public Suspension suspension1, suspension2, suspension3, suspension4;//悬挂
    public Hub hub1, hub2, hub3, hub4;//轮鼓
    public Rim rim1, rim2, rim3, rim4;//轮毂
    public Tire tire1, tire2, tire3, tire4;//轮胎
    public WheelCollider wc1, wc2, wc3, wc4;
    public float power = 2000;//物理馈力
    void Awake() {
    }
    void Start() {
        // Each suspension is fetched by part type and mount name and then cast, so these mount
        // names must match what CarLogic holds.
        suspension1 = (Suspension)car.Get("Suspension", "SuspensionMountFR");//右前
        suspension2 = (Suspension)car.Get("Suspension", "SuspensionMountFL");//左前
        suspension3 = (Suspension)car.Get("Suspension", "SuspensionMountRR");//右后
        suspension4 = (Suspension)car.Get("Suspension", "SuspensionMountRL");//左后
        if (!directDrive) {
            car.Init();//初始化
            // Each wheel collider comes from the GameObject of its suspension, so wc1 and wc2 are
            // the front wheels and wc3 and wc4 the rear. With directDrive set, they keep whatever
            // was assigned beforehand.
            wc1 = suspension1.GetComponent<WheelCollider>();
            wc2 = suspension2.GetComponent<WheelCollider>();
            wc3 = suspension3.GetComponent<WheelCollider>();
            wc4 = suspension4.GetComponent<WheelCollider>();
        }
    }
    void Update() {
        if (directDrive) {
            DirectDrive();
        } else {
            CarLogicDrive();
        }
    }

    private void CarLogicDrive() {
        // Torque and brake are never cleared on key release, so the last values set stay in force
        // until another key overwrites them.
        if (Input.GetKey(KeyCode.UpArrow)) {//前进
            wc3.motorTorque = power;
            wc4.motorTorque = power;
            wc3.brakeTorque = 0;
            wc4.brakeTorque = 0;
        }
        // This is checked after the forward key, so holding both keys ends in braking, with power
        // (2000 by default) as brake torque.
        if (Input.GetKey(KeyCode.DownArrow)) {//后退或刹车
            wc3.motorTorque = 0;
            wc4.motorTorque = 0;
            wc3.brakeTorque = power;
            wc4.brakeTorque = power;
        }
        // Right wins when both right and left are held; with neither held, the front wheels go
        // back to a 0 degree angle every frame.
        if (Input.GetKey(KeyCode.RightArrow)) {//右转
            wc1.steerAngle = 10;
            wc2.steerAngle = 10;
        } else if (Input.GetKey(KeyCode.LeftArrow)) {//左转
            wc1.steerAngle = -10;
            wc2.steerAngle = -10;
        } else {
            wc1.steerAngle = 0;
            wc2.steerAngle = 0;
        }
    }
    private void DirectDrive() {
        if (Input.GetKey(KeyCode.UpArrow)) {//前进
            wc3.motorTorque = power;
            wc4.motorTorque = power;
            wc3.brakeTorque = 0;
            wc4.brakeTorque = 0;
        }
        if (Input.GetKey(KeyCode.DownArrow)) {
            wc3.motorTorque = 0;
            wc4.motorTorque = 0;
            wc3.brakeTorque = power;
            wc4.brakeTorque = power;
        }
        if (Input.GetKey(KeyCode.RightArrow)) {
            wc1.steerAngle = 10;
            wc2.steerAngle = 10;
        } else if (Input.GetKey(KeyCode.LeftArrow)) {
            wc1.steerAngle = -10;
            wc2.steerAngle = -10;
        } else {
            wc1.steerAngle = 0;
            wc2.steerAngle = 0;
        }
    }
}
