using System;
using System.Xml.Serialization;

[Serializable, XmlRoot("task")]
public class Task
{
    public string taskName;
    public string description;
    public int value;
    public bool completed;
    
    public Task() : this("", "", 0)
    {
        completed = false;
    }

    public Task(string name, string description, int value) 
    {
        //the xml object must contain a default constructor in order for it to be serialized
        this.taskName = name;
        this.description = description;
        this.value = value;
    }

    public override string ToString()
    {
        return "Task name: " + this.taskName + ", Description: " + this.description + ", Points: " + this.value + ", Completed: " + this.completed;
    }
}
