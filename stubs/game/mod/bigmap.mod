name = "Big Map"
version = "1.0"
