name = ""
version = "0.3"
