/*
 * Forwards a click to another object: on OnClick it calls the method named functionName on tager
 * through Unity's SendMessage, passing nothing or one stored value chosen by MessageType.
 */
using UnityEngine;
using FENVEVEX;

//用于向gameobject发送消息
[System.Serializable]
[AddComponentMenu("HY/公用函数/消息发送SendMessageTo")]
public class SendMessageTo : MonoBehaviour
{
    public GameObject tager;
    public string functionName = string.Empty;
    public MesType MessageType;
    //用于发送不同的消息
    public int int_ = 0;
    public string string_;
    public GameObject object_;

    void OnClick()
    {
        // An unset target or an empty method name sends nothing.
        if (tager != null && functionName != string.Empty)
        {
            switch (MessageType)
            {
                case MesType.default_:
                    {
                        // SendMessage calls the named method on every MonoBehaviour of tager that
                        // has one by that name.
                        tager.SendMessage(functionName);
                    }
                    break;
                case MesType.int_:
                    {
                        tager.SendMessage(functionName, int_);
                        Debug.Log("Send  int[" + int_ + "]");
                    }
                    break;
                case MesType.string_:
                    {
                        tager.SendMessage(functionName, string_);
                        Debug.Log("Send  string_[" + string_ + "]");
                    }
                    break;
                case MesType.object_:
                    {
                        // The log after the send reads object_.name, so this case expects object_
                        // to be assigned.
                        tager.SendMessage(functionName, object_);
                        Debug.Log("Send  object_[" + object_.name + "]");
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
